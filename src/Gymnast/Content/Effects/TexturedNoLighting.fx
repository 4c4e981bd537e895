float4x4 matWorld;
float4x4 matViewProjection;
texture base_Tex;

sampler baseSampler = sampler_state
{
    Texture = <base_Tex>;
};

struct VS_OUTPUT
{
    float4 Pos : POSITION;
    float2 Tex : TEXCOORD0;
};

VS_OUTPUT vs_main(float4 pos : POSITION, float2 tex : TEXCOORD0)
{
    VS_OUTPUT o;
    o.Pos = mul(mul(pos, matWorld), matViewProjection);
    o.Tex = tex;
    return o;
}

float4 ps_main(float2 tex : TEXCOORD0) : COLOR0
{
    return tex2D(baseSampler, tex);
}

technique TexturedNoLighting
{
    pass Pass0
    {
        VertexShader = compile vs_1_1 vs_main();
        PixelShader = compile ps_1_1 ps_main();
    }
}
