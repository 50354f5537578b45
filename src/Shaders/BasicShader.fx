// Placeholder: the triangle scene's passes and the full-screen glow, blur and combine passes,
// each one plain pass.
float4x4 WVP;
texture Texture1;
texture TempTexture;
float2 BlurOffsets[15];
float BlurWeights[15];

sampler Sampler1 = sampler_state { Texture = <Texture1>; };
sampler TempSampler = sampler_state { Texture = <TempTexture>; };

void DiffuseVS(float4 position : POSITION, float4 color : COLOR0, out float4 oPosition : POSITION, out float4 oColor : COLOR0)
{
    oPosition = mul(position, WVP);
    oColor = color;
}

float4 DiffusePS(float4 color : COLOR0) : COLOR0
{
    return color;
}

float4 CopyPS(float2 uv : TEXCOORD0) : COLOR0
{
    return tex2D(Sampler1, uv);
}

float4 BlurPS(float2 uv : TEXCOORD0) : COLOR0
{
    float4 color = 0;
    for (int i = 0; i < 15; i++)
        color += tex2D(Sampler1, uv + BlurOffsets[i]) * BlurWeights[i];
    return color;
}

float4 CombinePS(float2 uv : TEXCOORD0) : COLOR0
{
    return tex2D(Sampler1, uv) + tex2D(TempSampler, uv);
}

technique DiffuseTextured { pass P0 { VertexShader = compile vs_2_0 DiffuseVS(); PixelShader = compile ps_2_0 DiffusePS(); } }
technique Glow { pass P0 { PixelShader = compile ps_2_0 CopyPS(); } }
technique BasicShaderBlur { pass P0 { PixelShader = compile ps_2_0 BlurPS(); } }
technique GlowCombine { pass P0 { PixelShader = compile ps_2_0 CombinePS(); } }
technique TwoDee { pass P0 { PixelShader = compile ps_2_0 CopyPS(); } }
