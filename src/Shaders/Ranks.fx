// Placeholder: the tentacle scene's mesh and full-screen passes, each one plain pass.
float4x4 WVP;
texture Texture;
texture TempTexture;
float Alpha = 1.0f;

sampler TextureSampler = sampler_state { Texture = <Texture>; };
sampler TempSampler = sampler_state { Texture = <TempTexture>; };

float4 MeshVS(float4 position : POSITION) : POSITION
{
    return mul(position, WVP);
}

float4 WhitePS() : COLOR0
{
    return 1;
}

float4 CopyPS(float2 uv : TEXCOORD0) : COLOR0
{
    return tex2D(TextureSampler, uv) * float4(1, 1, 1, Alpha);
}

float4 MultiplyPS(float2 uv : TEXCOORD0) : COLOR0
{
    return tex2D(TextureSampler, uv) * tex2D(TempSampler, uv);
}

technique BasicShaderRanksZ { pass P0 { VertexShader = compile vs_2_0 MeshVS(); PixelShader = compile ps_2_0 WhitePS(); } }
technique BasicShaderRanks { pass P0 { VertexShader = compile vs_2_0 MeshVS(); PixelShader = compile ps_2_0 WhitePS(); } }
technique BasicShaderSSAO { pass P0 { PixelShader = compile ps_2_0 CopyPS(); } }
technique BasicShaderBlurH { pass P0 { PixelShader = compile ps_2_0 CopyPS(); } }
technique BasicShaderBlurV { pass P0 { PixelShader = compile ps_2_0 CopyPS(); } }
technique BasicShaderMultiply2D { pass P0 { PixelShader = compile ps_2_0 MultiplyPS(); } }
technique VolymetricLight { pass P0 { PixelShader = compile ps_2_0 CopyPS(); } }
technique TwoDee { pass P0 { PixelShader = compile ps_2_0 CopyPS(); } }
