using SlimDX;
using SlimDX.Direct3D9;

namespace LorneRel.Scene
{
    /// <summary>
    /// Perspective camera that can follow a position frame and a target frame; uploads its
    /// matrices and position to its effect.
    /// </summary>
    public class Camera
    {
        public Vector3 Position;
        public Vector3 Target;
        public Vector3 Up;
        public float Near, Far, Aspect, Fov;

        public Frame FramePosition;
        public Frame FrameTarget;

        public Matrix View;
        public Matrix Projection;

        private EffectWrapper effect;

        public Camera(Effect effect)
        {
            this.effect = new EffectWrapper(effect);
        }

        public void SetupCamera(Matrix world)
        {
            // As in Light.SetupLight, the frames are used only when both are set, and only their
            // local translation is taken.
            if (FramePosition != null && FrameTarget != null)
            {
                Vector3 scale;
                Quaternion rotation;

                FramePosition.TransformationMatrix.Decompose(out scale, out rotation, out Position);
                FrameTarget.TransformationMatrix.Decompose(out scale, out rotation, out Target);
            }

            View = Matrix.LookAtLH(Position, Target, Up);
            Projection = Matrix.PerspectiveFovLH(Fov, Aspect, Near, Far);

            effect.SetupCamera(this);
            effect.SetupWorld(world, this);
            effect.Effect.SetValue(effect.WVP, world * View * Projection);
            effect.Effect.SetValue(effect.CameraPosition, Position);
        }
    }
}
