// Efekt: a point light with shadow mapping, in GLSL 1.10. The content builder compiles each
// technique below twice, with "#define VERTEX" or "#define FRAGMENT" and the technique's name.
#pragma technique Technika_MapaGlebi
#pragma technique Technika_Rysowanie

uniform mat4 World;
uniform mat4 Kamera_ViewProjection;
uniform mat4 ZrodloSwiatla_ViewProjection;
uniform vec3 PozycjaZrodlaSwiatla;
uniform vec3 PozycjaKamery;
uniform float MaksymalnaOdlegloscZrodlaSwiatla;
// Game1 pushes the bias only while a key is held, so until then this default, its starting value, rules.
uniform float PoprawkaGlebi = 0.01;
uniform bool MapowanieCieni;
uniform vec4 Kolor;
uniform sampler2D MapaGlebi;

varying vec3 pozycjaSwiat;
varying vec3 normalna;
varying vec4 pozycjaZeSwiatla;

#ifdef VERTEX
attribute vec4 Position0;
attribute vec3 Normal0;

void main()
{
    vec4 swiat = Position0 * World;
    pozycjaSwiat = swiat.xyz;
    pozycjaZeSwiatla = swiat * ZrodloSwiatla_ViewProjection;
    normalna = (vec4(Normal0, 0.0) * World).xyz;
#ifdef Technika_MapaGlebi
    gl_Position = pozycjaZeSwiatla;
#else
    gl_Position = swiat * Kamera_ViewProjection;
#endif
}
#endif

#ifdef FRAGMENT
// The distance from the light over MaksymalnaOdlegloscZrodlaSwiatla, 0..1: what the depth map holds.
float glebia()
{
    return clamp(distance(pozycjaSwiat, PozycjaZrodlaSwiatla) / MaksymalnaOdlegloscZrodlaSwiatla, 0.0, 1.0);
}

void main()
{
#ifdef Technika_MapaGlebi
    gl_FragColor = vec4(vec3(glebia()), 1.0);
#else
    float swiatlo = 1.0;
    if (MapowanieCieni && pozycjaZeSwiatla.w > 0.0)
    {
        vec2 mapa = pozycjaZeSwiatla.xy / pozycjaZeSwiatla.w * vec2(0.5, -0.5) + 0.5;
        // A point farther from the light than the surface stored in the map lies in its shadow.
        if (mapa == clamp(mapa, 0.0, 1.0) && glebia() - texture2D(MapaGlebi, mapa).r > PoprawkaGlebi)
            swiatlo = 0.0;
    }
    vec3 n = normalize(normalna);
    vec3 l = normalize(PozycjaZrodlaSwiatla - pozycjaSwiat);
    vec3 h = normalize(l + normalize(PozycjaKamery - pozycjaSwiat));
    float rozproszone = max(dot(n, l), 0.0);
    float odblask = pow(max(dot(n, h), 0.0), 32.0);
    gl_FragColor = vec4(Kolor.rgb * (0.25 + 0.75 * swiatlo * rozproszone) + 0.3 * swiatlo * odblask, Kolor.a);
#endif
}
#endif
