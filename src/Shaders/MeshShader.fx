// Placeholder: the sea floor scene's mesh passes draw the texture, and its SSAO pass copies its
// input; each technique is one plain pass.
float4x4 WVP;
texture Texture;

sampler TextureSampler = sampler_state { Texture = <Texture>; };

void MeshVS(float4 position : POSITION, float2 uv : TEXCOORD0, out float4 oPosition : POSITION, out float2 oUv : TEXCOORD0)
{
    oPosition = mul(position, WVP);
    oUv = uv;
}

float4 TexturePS(float2 uv : TEXCOORD0) : COLOR0
{
    return tex2D(TextureSampler, uv);
}

technique BasicShaderZ { pass P0 { VertexShader = compile vs_2_0 MeshVS(); PixelShader = compile ps_2_0 TexturePS(); } }
technique BasicShaderSSAO { pass P0 { PixelShader = compile ps_2_0 TexturePS(); } }
technique BasicShaderRanks { pass P0 { VertexShader = compile vs_2_0 MeshVS(); PixelShader = compile ps_2_0 TexturePS(); } }
technique BasicShaderSimple { pass P0 { VertexShader = compile vs_2_0 MeshVS(); PixelShader = compile ps_2_0 TexturePS(); } }
