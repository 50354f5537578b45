using SlimDX;
using SlimDX.Direct3D9;

namespace LorneRel.Scene
{
    public class EffectWrapper
    {
        public EffectHandle World;
        public EffectHandle View;
        public EffectHandle Projection;
        public EffectHandle NormalMatrix;
        public EffectHandle WVP;
        public EffectHandle VP;
        public EffectHandle Texture;
        public EffectHandle DepthTexture;
        public EffectHandle Time;
        public EffectHandle Lights;
        public EffectHandle CameraPosition;
        public Effect Effect;

        /// <summary>
        /// Handles are looked up once by name so that later sets avoid string lookups. A name the
        /// shader does not declare gives no usable handle.
        /// </summary>
        public EffectWrapper(Effect effect)
        {
            Effect = effect;
            World = effect.GetParameter("World", 0);
            View = effect.GetParameter("View", 0);
            Projection = effect.GetParameter("Projection", 0);
            NormalMatrix = effect.GetParameter("NormalMatrix", 0);
            WVP = effect.GetParameter("WVP", 0);
            VP = effect.GetParameter("VP", 0);
            Texture = effect.GetParameter("Texture", 0);
            DepthTexture = effect.GetParameter("DepthTexture", 0);
            Time = effect.GetParameter("Time", 0);
            Lights = effect.GetParameter("Lights", 0);
            CameraPosition = effect.GetParameter("CameraPosition", 0);
        }

        public void SetupCamera(Camera camera)
        {
            Effect.SetValue(View, camera.View);
            Effect.SetValue(Projection, camera.Projection);
        }

        /// <summary>
        /// The normal matrix is the inverse transpose of world times view, so normals stay
        /// perpendicular to surfaces under non-uniform scale. It is in view space, not world space.
        /// </summary>
        public void SetupWorld(Matrix world, Camera camera)
        {
            Matrix normal = new Matrix();
            Matrix.Multiply(ref world, ref camera.View, out normal);
            // A singular world matrix cannot be inverted, so such input gives no usable normals.
            normal.Invert();
            normal = Matrix.Transpose(normal);

            Effect.SetValue(World, world);
            Effect.SetValue(NormalMatrix, normal);
        }

        public void SetupMaterial(Material material)
        {
        }

        public void SetupLight(Light light)
        {
        }


    }


}
