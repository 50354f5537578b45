/*
 * Holds one set of surface values on the CPU side and copies them into a shader's CurrentMaterial
 * structure and two texture parameters. The constructor looks up every parameter handle once, and
 * the Set overloads only change fields. Nothing reaches the shader until SetupMaterial runs, so
 * callers change fields and call it before the effect begins.
 */
using SlimDX;
using SlimDX.Direct3D9;

namespace LorneRel.Scene
{
    public class Material
    {
        public int Identifier;

        /// <summary>
        /// Public fields can be edited freely between draws and affect rendering only through
        /// SetupMaterial.
        /// </summary>
        public Color4 Diffuse;
        public Texture DiffuseTexture;
        public Color4 Specular;
        public float Gloss;
        public Color4 SelfIllumination;
        public float DisplacementAmount;
        public Texture DisplacementTexture;
        public Vector2 DisplacementOffset;
        public Vector2 DisplacementScale;
        public Effect Effect;

        protected EffectHandle DiffuseHandle;
        protected EffectHandle DiffuseTextureHandle;
        protected EffectHandle SpecularHandle;
        protected EffectHandle GlossHandle;
        protected EffectHandle SelfIlluminationHandle;

        protected EffectHandle DisplacementAmountHandle;
        protected EffectHandle DisplacementTextureHandle;
        protected EffectHandle DisplacementOffsetHandle;
        protected EffectHandle DisplacementScaleHandle;

        protected EffectHandle UseDiffuseTextureHandle;

        public Material(int identifier, Effect effect)
        {
            Identifier = identifier;
            Effect = effect;
            // Most handles are members of the CurrentMaterial struct and are looked up relative to
            // its handle; the two textures are top-level parameters, looked up with a null parent.
            var material = Effect.GetParameter(null, "CurrentMaterial");
            DiffuseHandle = Effect.GetParameter(material, "Diffuse");
            DiffuseTextureHandle = Effect.GetParameter(null, "DiffuseTexture");
            SpecularHandle = Effect.GetParameter(material, "Specular");
            GlossHandle = Effect.GetParameter(material, "Gloss");
            SelfIlluminationHandle = Effect.GetParameter(material, "SelfIllumination");
            DisplacementAmountHandle = Effect.GetParameter(material, "DisplacementAmount");
            DisplacementTextureHandle = Effect.GetParameter(null, "DisplacementTexture");
            DisplacementOffsetHandle = Effect.GetParameter(material, "DisplacementOffset");
            DisplacementScaleHandle = Effect.GetParameter(material, "DisplacementScale");
            UseDiffuseTextureHandle = Effect.GetParameter(material, "UseDiffuseTexture");

        }

        /// <summary>
        /// Replaces every surface field in one call, including both textures.
        /// </summary>
        public void Set(Color4 diffuse, Texture diffuseTexture, Color4 specular, float gloss, Color4 selfIllumination, float displacementAmount, Texture displacementTexture, Vector2 displacementOffset, Vector2 displacementScale)
        {
            Diffuse = diffuse;
            DiffuseTexture = diffuseTexture;
            Specular = specular;
            Gloss = gloss;
            SelfIllumination = selfIllumination;
            DisplacementAmount = displacementAmount;
            DisplacementTexture = displacementTexture;
            DisplacementOffset = displacementOffset;
            DisplacementScale = displacementScale;
        }
        /// <summary>
        /// Short form for untextured surfaces: it clears both textures and resets the displacement
        /// mapping to offset 0 and scale 1.
        /// </summary>
        public void Set(Color4 diffuse, Color4 specular, float gloss, Color4 selfIllumination, float displacementAmount)
        {
            Diffuse = diffuse;
            DiffuseTexture = null;
            Specular = specular;
            Gloss = gloss;
            SelfIllumination = selfIllumination;
            DisplacementAmount = displacementAmount;
            DisplacementTexture = null;
            DisplacementOffset = new Vector2(0, 0);
            DisplacementScale = new Vector2(1, 1);
        }

        public void SetupMaterial()
        {
            Effect.SetValue(DiffuseHandle, Diffuse);
            // With no diffuse texture only the UseDiffuseTexture flag is set false, and the
            // DiffuseTexture parameter keeps the last texture bound to it.
            if (DiffuseTexture != null)
            {
                Effect.SetValue(UseDiffuseTextureHandle, true);
                Effect.SetTexture(DiffuseTextureHandle, DiffuseTexture);
            }
            else
            {
                Effect.SetValue<bool>(UseDiffuseTextureHandle, false);
            }

            Effect.SetValue(SpecularHandle, Specular);
            Effect.SetValue(GlossHandle, Gloss);
            Effect.SetValue(SelfIlluminationHandle, SelfIllumination);

            Effect.SetValue(DisplacementAmountHandle, DisplacementAmount);
            // Sent with or without a displacement texture, so no earlier draw's texture, offset or
            // scale stays bound.
            Effect.SetTexture(DisplacementTextureHandle, DisplacementTexture);
            Effect.SetValue(DisplacementOffsetHandle, DisplacementOffset);
            Effect.SetValue(DisplacementScaleHandle, DisplacementScale);
        }
    }
}
