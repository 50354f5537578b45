// Placeholder: full-screen helper passes (copy, blur, multiply), each one plain pass.
texture Texture1;
texture Texture2;
float2 BlurOffsets[15];
float BlurWeights[15];
float Alpha = 1.0f;

sampler Sampler1 = sampler_state { Texture = <Texture1>; };
sampler Sampler2 = sampler_state { Texture = <Texture2>; };

float4 TwoDeePS(float2 uv : TEXCOORD0) : COLOR0
{
    return tex2D(Sampler1, uv) * float4(1, 1, 1, Alpha);
}

float4 BlurPS(float2 uv : TEXCOORD0) : COLOR0
{
    float4 color = 0;
    for (int i = 0; i < 15; i++)
        color += tex2D(Sampler1, uv + BlurOffsets[i]) * BlurWeights[i];
    return color;
}

float4 MultiplyPS(float2 uv : TEXCOORD0) : COLOR0
{
    return tex2D(Sampler1, uv) * tex2D(Sampler2, uv);
}

technique TwoDee { pass P0 { PixelShader = compile ps_2_0 TwoDeePS(); } }
technique Blur { pass P0 { PixelShader = compile ps_2_0 BlurPS(); } }
technique FulBlur { pass P0 { PixelShader = compile ps_2_0 BlurPS(); } }
technique Multiply { pass P0 { PixelShader = compile ps_2_0 MultiplyPS(); } }
