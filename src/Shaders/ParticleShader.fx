// Placeholder: the particle update passes copy their input, and the particles are drawn as white
// points; each technique is one plain pass.
float4x4 WVP;
texture PositionTexture;
texture VelocityTexture;

sampler PositionSampler = sampler_state { Texture = <PositionTexture>; };
sampler VelocitySampler = sampler_state { Texture = <VelocityTexture>; };

float4 PositionPS(float2 uv : TEXCOORD0) : COLOR0
{
    return tex2D(PositionSampler, uv);
}

float4 VelocityPS(float2 uv : TEXCOORD0) : COLOR0
{
    return tex2D(VelocitySampler, uv);
}

float4 PointVS(float4 position : POSITION) : POSITION
{
    return mul(position, WVP);
}

float4 WhitePS() : COLOR0
{
    return 1;
}

technique VelocityUpdate { pass P0 { PixelShader = compile ps_2_0 VelocityPS(); } }
technique VelocityUpdate2 { pass P0 { PixelShader = compile ps_2_0 VelocityPS(); } }
technique PositionUpdate { pass P0 { PixelShader = compile ps_2_0 PositionPS(); } }
technique Copy { pass P0 { PixelShader = compile ps_2_0 PositionPS(); } }
technique ParticleRender { pass P0 { VertexShader = compile vs_2_0 PointVS(); PixelShader = compile ps_2_0 WhitePS(); } }
technique ParticleRender2 { pass P0 { VertexShader = compile vs_2_0 PointVS(); PixelShader = compile ps_2_0 WhitePS(); } }
