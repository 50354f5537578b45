/*
 * Holds one element of the shader's Lights array. The constructor resolves handles for element
 * Identifier, and Set stores position, target, colour, field of view and clip range. SetupLight
 * computes a world-view-projection matrix and uploads all values to that element before a draw.
 */
using SlimDX;
using SlimDX.Direct3D9;

namespace LorneRel.Scene {
	public class Light {
		public int Identifier;
		public Vector3 Position;
		public Vector3 Target;
		public Color4 Color;
		public float Fov, Near, Far;
		
		public Frame FrameLight;
		public Frame FrameTarget;
		
		public EffectHandle PositionHandle;
		public EffectHandle TargetHandle;
		public EffectHandle ColorHandle;
		public EffectHandle WVPHandle;
		public EffectHandle NearHandle;
		public EffectHandle FarHandle;
		
		public Effect Effect;
		
		public Light(int identifier, Effect effect) {
			this.Identifier = identifier;
			this.Effect = effect;
			
			EffectHandle lightArray = Effect.GetParameter(null, "Lights");
			// Identifier must be a valid index into the shader's Lights array.
			EffectHandle light = Effect.GetParameterElement(lightArray, Identifier);
			
			PositionHandle = Effect.GetParameter(light, "Position");
			TargetHandle = Effect.GetParameter(light, "Target");
			ColorHandle = Effect.GetParameter(light, "Color");
 			NearHandle = Effect.GetParameter(light, "Near");
			FarHandle = Effect.GetParameter(light, "Far");
			WVPHandle = Effect.GetParameter(light, "WVP");
		}
		
		public void Set(Vector3 position, Vector3 target, Color4 color, float fov, float near, float far) {
			Position = position;
			Target = target;
			Color = color;
			
			Fov = fov;
			Near = near;
			Far = far;
		}
		
		public void SetupLight(Matrix world) {		
			// Only when both frames are attached are Position and Target replaced by the
			// translations of their local matrices; otherwise the values from Set stay.
			if (FrameLight != null && FrameTarget != null) {
				Vector3 scale;
				Quaternion rotation;
				
				FrameLight.TransformationMatrix.Decompose(out scale, out rotation, out Position);
				FrameTarget.TransformationMatrix.Decompose(out scale, out rotation, out Target);
			}
			
			Matrix view = Matrix.LookAtLH(Position, Target, Vector3.UnitY);
			// Aspect is fixed at 1.33, and the view uses +Y as up.
			Matrix projection = Matrix.PerspectiveFovLH(Fov, 1.33f, Near, Far);
			
			Matrix wvp = world * view * projection;

			Effect.SetValue<Vector3>(PositionHandle, Position);
			Effect.SetValue<Vector3>(TargetHandle, Target);
			Effect.SetValue<Color4>(ColorHandle, Color);
			Effect.SetValue<float>(NearHandle, Near);
			Effect.SetValue<float>(FarHandle, Far);
			Effect.SetValue<Matrix>(WVPHandle, wvp);
		}
	}
}
