/*
 * Shows a single loading image: Load reads the texture after the base setup, and each Render draws
 * it over the full-screen quad and presents the frame.
 */
namespace LorneRel.Effects
{
	using SlimDX;
	using SlimDX.Direct3D9;
	using LorneRel.Editor;

	public class LoadingEffect : DemoEffect
	{
		private Texture loadingTextureHelvete;		

		public LoadingEffect(Device device) : base(device)
		{
			
		}

		public override void Load()
		{
			base.Load();
			
			loadingTextureHelvete = Texture.FromFile(device, "Content/Textures/Loading.png");
		}
				
		public override void Render(float demoTime, float effectTime, float elapsedTime)
		{
			device.BeginScene();

			DrawTextureToScreen(utilShader, "TwoDee", loadingTextureHelvete, this.screenBuffer, true);
			
			device.EndScene();
			device.Present();
		}		
	}
}
