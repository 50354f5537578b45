/*
 * Draws one rotating teapot with the TestShader.fx effect straight to the back buffer, with no
 * render targets. The constructor creates both resources, so Load only calls the base. Render
 * builds a fixed view and projection each frame and reads the three rotation properties for the
 * world matrix.
 */
using SlimDX;
using SlimDX.Direct3D9;
using LorneRel.Editor;

namespace LorneRel
{
    public class TeapotEffect : DemoEffect
    {
        // shader stuff
        Effect effect;
        
        // geometry stuff
        Mesh mesh;

        // variables
        float rotateX;
        float rotateY;
        float rotateZ;

        [ControlFloatSlider(-6, 6)]
        public float RotateX
        {
            get { return rotateX; }
            set { rotateX = value; }
        }

        [ControlFloatSlider(-6, 6)]
        public float RotateY
        {
            get { return rotateY; }
            set { rotateY = value; }
        }

        [ControlFloatSlider(-6, 6)]
        public float RotateZ
        {
            get { return rotateZ; }
            set { rotateZ = value; }
        }
	
        public TeapotEffect(Device device)
            : base(device)
        {
            // load resources
            effect = DemoUtil.LoadEffect(device, "Shaders/TestShader.fx");
            mesh = Mesh.CreateTeapot(device);
        }

        public override void Load()
        {
            base.Load();
        }

        public override void Render(float demoTime, float effectTime, float elapsedTime)
        {
            device.SetRenderState(RenderState.ZEnable, true);
            device.SetRenderState(RenderState.ZWriteEnable, true);
            device.SetRenderState(RenderState.AlphaBlendEnable, false);
            device.SetRenderState(RenderState.CullMode, SlimDX.Direct3D9.Cull.None);

            effect.Technique = "DiffuseTextured";

            Vector3 cameraPosition = new Vector3(5, 5, 5);

            device.BeginScene();
            device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, new Color4(0, 0, 0, 0), 1.0f, 0);
            effect.Begin();
            effect.BeginPass(0);

            // Create camera matrices
            Matrix view = Matrix.LookAtLH(cameraPosition, new Vector3(0, 0, 0),
                Vector3.UnitY);

            // 0.61086524 radians is a 35-degree field of view; the aspect is 1.33, with near and
            // far planes at 0.1 and 3000.
            Matrix projection = Matrix.PerspectiveFovLH(0.61086524f,
                1.33f,
                0.1f, 3000.0f);

            effect.SetValue("CameraPosition", new Vector3(0, 0, 100));

            // The properties are passed in yaw, pitch, roll order, so RotateX turns about the Y
            // axis, RotateY about X and RotateZ about Z.
            Matrix worldMatrix = Matrix.Identity * Matrix.RotationYawPitchRoll(
                    rotateX, rotateY, rotateZ);

            // set camera
            SetupCamera(effect, worldMatrix, view, projection);

            mesh.DrawSubset(0);

            effect.EndPass();
            effect.End();

            device.EndScene();
            device.Present();
        }
    }
}
