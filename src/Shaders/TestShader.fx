// Placeholder: draws the vertices in their diffuse colour, one plain pass.
float4x4 WVP;

void DiffuseVS(float4 position : POSITION, float4 color : COLOR0, out float4 oPosition : POSITION, out float4 oColor : COLOR0)
{
    oPosition = mul(position, WVP);
    oColor = color;
}

float4 DiffusePS(float4 color : COLOR0) : COLOR0
{
    return color;
}

technique DiffuseTextured { pass P0 { VertexShader = compile vs_2_0 DiffuseVS(); PixelShader = compile ps_2_0 DiffusePS(); } }
