// Placeholder: the mesh scenes' passes draw each mesh in its material's diffuse colour, and the
// SSAO combine pass copies its input; each technique is one plain pass.
struct MaterialData
{
    float4 Diffuse;
};

float4x4 WVP;
MaterialData CurrentMaterial;
texture SSAOTexture;

sampler SSAOSampler = sampler_state { Texture = <SSAOTexture>; };

float4 MeshVS(float4 position : POSITION) : POSITION
{
    return mul(position, WVP);
}

float4 MaterialPS() : COLOR0
{
    return CurrentMaterial.Diffuse;
}

float4 CopyPS(float2 uv : TEXCOORD0) : COLOR0
{
    return tex2D(SSAOSampler, uv);
}

technique ShadowTechnique { pass P0 { VertexShader = compile vs_2_0 MeshVS(); PixelShader = compile ps_2_0 MaterialPS(); } }
technique SimpleWShadowTechnique { pass P0 { VertexShader = compile vs_2_0 MeshVS(); PixelShader = compile ps_2_0 MaterialPS(); } }
technique SimpleTechnique { pass P0 { VertexShader = compile vs_2_0 MeshVS(); PixelShader = compile ps_2_0 MaterialPS(); } }
technique SSAONormalTechnique { pass P0 { VertexShader = compile vs_2_0 MeshVS(); PixelShader = compile ps_2_0 MaterialPS(); } }
technique SSAOCombineTechnique { pass P0 { PixelShader = compile ps_2_0 CopyPS(); } }
technique EndTechnique { pass P0 { VertexShader = compile vs_2_0 MeshVS(); PixelShader = compile ps_2_0 MaterialPS(); } }
