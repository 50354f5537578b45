/*
 * Looks up the handles of an effect's named parameters once, at construction, so the setters can
 * pass handles instead of names. SetupCamera writes the view and projection matrices from a
 * camera. SetupWorld writes the world matrix and a normal matrix derived from it and the camera's
 * view.
 */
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

        public EffectWrapper(Effect effect)
        {
            Effect = effect;
            // A null parent handle makes each lookup search the effect's top-level parameters by
            // name.
            World = effect.GetParameter(null, "World");
            View = effect.GetParameter(null, "View");
            Projection = effect.GetParameter(null, "Projection");
            NormalMatrix = effect.GetParameter(null, "NormalMatrix");
            WVP = effect.GetParameter(null, "WVP");
            VP = effect.GetParameter(null, "VP");
            Texture = effect.GetParameter(null, "Texture");
            DepthTexture = effect.GetParameter(null, "DepthTexture");
            Time = effect.GetParameter(null, "Time");
            Lights = effect.GetParameter(null, "Lights");
            CameraPosition = effect.GetParameter(null, "CameraPosition");
        }

        public void SetupCamera(Camera camera)
        {
            Effect.SetValue(View, camera.View);
            Effect.SetValue(Projection, camera.Projection);
        }

        public void SetupWorld(Matrix world, Camera camera)
        {
            // The normal matrix is the inverse transpose of world times view, so normals stay
            // perpendicular to surfaces under non-uniform scaling. For example, a world that
            // doubles x scales normals' x by one half.
            Matrix normal = new Matrix();
            Matrix.Multiply(ref world, ref camera.View, out normal);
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
