// Stand-in for MonoGame's content builder (dotnet-mgcb), which cannot run on these machines: its
// effect compiler needs Windows' Direct3D compiler and its model importer a newer glibc. It turns
// the sources in a Content folder into the .xnb files that MonoGame 3.8.3 DesktopGL reads:
//   NAME.glsl -> Effect (GLSL 1.10, OpenGL profile), NAME.obj -> Model.
// Only what this project's Content uses is supported; ../../shared/CONTENT-FORMATS.md gives the formats.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework.Graphics;

namespace KompilatorZawartosci
{
    static class Program
    {
        const string Czytniki = "Microsoft.Xna.Framework.Content.{0}Reader, MonoGame.Framework";

        /// <summary>Usage: KompilatorZawartosci SOURCE_FOLDER OUTPUT_FOLDER</summary>
        static void Main(string[] args)
        {
            // Only the files directly in SOURCE_FOLDER are built, each to OUTPUT_FOLDER/NAME.xnb
            // with the importer chosen by extension, and files of any other extension are skipped
            // without a message; MonoGame's builder instead builds the assets listed in a .mgcb
            // project file, each with its named importer and processor.
            Directory.CreateDirectory(args[1]);
            foreach (var plik in Directory.GetFiles(args[0]))
            {
                var cel = Path.Combine(args[1], Path.GetFileNameWithoutExtension(plik) + ".xnb");
                // MonoGame's effect importer reads HLSL .fx sources and translates their shaders;
                // here GLSL source is used as written, with only generated defines and a wrapper
                // around main added, so the text must already compile for the OpenGL profile.
                if (plik.EndsWith(".glsl"))
                    ZapiszXnb(cel, new[] { "Effect" }, w => Efekt(File.ReadAllText(plik), w), 0, null);
                else if (plik.EndsWith(".obj"))
                    Model(File.ReadAllLines(plik), cel);
            }
        }

        /// <summary>The .xnb container: readers by name, the asset (reader 1), then shared resources.</summary>
        static void ZapiszXnb(string cel, string[] czytniki, Action<BinaryWriter> zasob, int wspolne, Action<BinaryWriter> zasobyWspolne)
        {
            var strumien = new MemoryStream();
            var w = new BinaryWriter(strumien);
            w.Write(Encoding.ASCII.GetBytes("XNBd"));
            w.Write((byte)5);
            w.Write((byte)0);
            w.Write(0);
            w.Write7BitEncodedInt(czytniki.Length);
            foreach (var czytnik in czytniki)
            {
                w.Write(string.Format(Czytniki, czytnik));
                w.Write(0);
            }
            w.Write7BitEncodedInt(wspolne);
            w.Write7BitEncodedInt(1);
            zasob(w);
            zasobyWspolne?.Invoke(w);
            w.Seek(6, SeekOrigin.Begin);
            w.Write((int)strumien.Length);
            File.WriteAllBytes(cel, strumien.ToArray());
        }

        record Parametr(string Nazwa, string Typ, float[] Domyslne, int Rejestr);

        /// <summary>
        /// An effect: one pass per "#pragma technique NAME", its shaders compiled from the source with
        /// "#define NAME" and "#define VERTEX" or "#define FRAGMENT". The uniforms become parameters
        /// held in one constant buffer, Parametry, of a vec4 register each (four for a matrix).
        /// </summary>
        static void Efekt(string zrodlo, BinaryWriter xnb)
        {
            var klucz = BitConverter.ToInt32(SHA256.HashData(Encoding.UTF8.GetBytes(zrodlo)));
            var techniki = Regex.Matches(zrodlo, @"^\s*#pragma\s+technique\s+(\w+)", RegexOptions.Multiline)
                .Select(m => m.Groups[1].Value).ToList();
            var parametry = new List<Parametr>();
            var definicje = new StringBuilder();
            int rejestr = 0;
            zrodlo = Regex.Replace(zrodlo, @"^\s*uniform\s+(mat4|vec4|vec3|float|bool)\s+(\w+)\s*(=([^;]*))?;",
                m =>
                {
                    var typ = m.Groups[1].Value;
                    var domyslne = Regex.Matches(m.Groups[4].Value, @"-?[\d.]+|true")
                        .Select(d => d.Value == "true" ? 1f : float.Parse(d.Value, CultureInfo.InvariantCulture)).ToArray();
                    parametry.Add(new Parametr(m.Groups[2].Value, typ, domyslne, rejestr));
                    var r = $"Parametry[{rejestr}]";
                    definicje.AppendLine($"#define {m.Groups[2].Value} " + typ switch
                    {
                        "mat4" => $"mat4({r}, Parametry[{rejestr + 1}], Parametry[{rejestr + 2}], Parametry[{rejestr + 3}])",
                        "vec3" => r + ".xyz",
                        "float" => r + ".x",
                        "bool" => $"({r}.x != 0.0)",
                        _ => r
                    });
                    rejestr += typ == "mat4" ? 4 : 1;
                    return "";
                }, RegexOptions.Multiline);
            var tekstury = Regex.Matches(zrodlo, @"^\s*uniform\s+sampler2D\s+(\w+)\s*;", RegexOptions.Multiline)
                .Select(m => m.Groups[1].Value).ToList();
            var atrybuty = Regex.Matches(zrodlo, @"^\s*attribute\s+\w+\s+([A-Za-z]+)(\d+)\s*;", RegexOptions.Multiline);

            var w = new BinaryWriter(new MemoryStream());
            w.Write(Encoding.ASCII.GetBytes("MGFX"));
            w.Write((byte)10);
            w.Write((byte)0);
            w.Write(klucz);

            w.Write(1);
            w.Write("Parametry");
            w.Write((short)(rejestr * 16));
            w.Write(parametry.Count);
            for (int i = 0; i < parametry.Count; i++)
            {
                w.Write(i);
                w.Write((ushort)(parametry[i].Rejestr * 16));
            }

            w.Write(techniki.Count * 2);
            foreach (var technika in techniki)
                foreach (var wierzcholki in new[] { true, false })
                {
                    var glsl = $"#define {technika}\n#define {(wierzcholki ? "VERTEX" : "FRAGMENT")}\n" +
                        $"uniform vec4 Parametry[{rejestr}];\n{definicje}";
                    if (wierzcholki)
                        glsl += "#define main main_\n" + zrodlo + "\n#undef main\nuniform vec4 posFixup;\nvoid main()\n{\n" +
                            "    main_();\n    gl_Position.y = gl_Position.y * posFixup.y;\n" +
                            "    gl_Position.xy += posFixup.zw * gl_Position.ww;\n" +
                            "    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;\n}\n";
                    else
                        glsl += zrodlo;
                    w.Write(wierzcholki);
                    var bajty = Encoding.UTF8.GetBytes(glsl);
                    w.Write(bajty.Length);
                    w.Write(bajty);
                    var probniki = wierzcholki ? new List<string>() : tekstury;
                    w.Write((byte)probniki.Count);
                    for (int i = 0; i < probniki.Count; i++)
                    {
                        w.Write((byte)0);
                        w.Write((byte)i);
                        w.Write((byte)i);
                        w.Write(false);
                        w.Write(probniki[i]);
                        w.Write((byte)(parametry.Count + i));
                    }
                    w.Write((byte)1);
                    w.Write((byte)0);
                    w.Write((byte)(wierzcholki ? atrybuty.Count : 0));
                    if (wierzcholki)
                        foreach (Match a in atrybuty)
                        {
                            w.Write(a.Groups[1].Value + a.Groups[2].Value);
                            w.Write((byte)Enum.Parse<VertexElementUsage>(a.Groups[1].Value));
                            w.Write(byte.Parse(a.Groups[2].Value));
                            w.Write((short)0);
                        }
                }

            w.Write(parametry.Count + tekstury.Count);
            foreach (var p in parametry)
            {
                var (klasa, typ, wiersze, kolumny) = p.Typ switch
                {
                    "mat4" => (EffectParameterClass.Matrix, EffectParameterType.Single, 4, 4),
                    "vec4" => (EffectParameterClass.Vector, EffectParameterType.Single, 1, 4),
                    "vec3" => (EffectParameterClass.Vector, EffectParameterType.Single, 1, 3),
                    "float" => (EffectParameterClass.Scalar, EffectParameterType.Single, 1, 1),
                    _ => (EffectParameterClass.Scalar, EffectParameterType.Bool, 1, 1)
                };
                ZapiszNaglowekParametru(w, klasa, typ, p.Nazwa, wiersze, kolumny);
                for (int i = 0; i < wiersze * kolumny; i++)
                    w.Write(i < p.Domyslne.Length ? p.Domyslne[i] : 0f);
            }
            foreach (var t in tekstury)
                ZapiszNaglowekParametru(w, EffectParameterClass.Object, EffectParameterType.Texture2D, t, 0, 0);

            w.Write(techniki.Count);
            for (int i = 0; i < techniki.Count; i++)
            {
                w.Write(techniki[i]);
                w.Write(0);
                w.Write(1);
                w.Write("P0");
                w.Write(0);
                w.Write(2 * i);
                w.Write(2 * i + 1);
                w.Write(false);
                w.Write(false);
                w.Write(false);
            }
            w.Write(Encoding.ASCII.GetBytes("MGFX"));

            var mgfx = ((MemoryStream)w.BaseStream).ToArray();
            xnb.Write(mgfx.Length);
            xnb.Write(mgfx);
        }

        static void ZapiszNaglowekParametru(BinaryWriter w, EffectParameterClass klasa, EffectParameterType typ, string nazwa, int wiersze, int kolumny)
        {
            w.Write((byte)klasa);
            w.Write((byte)typ);
            w.Write(nazwa);
            w.Write("");
            w.Write(0);
            w.Write((byte)wiersze);
            w.Write((byte)kolumny);
            w.Write(0);
            w.Write(0);
        }

        /// <summary>
        /// A Wavefront .obj of v, vn and triangles written v//vn, as one bone, one mesh and one part of
        /// Position and Normal vertices with 16-bit indices and no effect. The .obj's counter-clockwise
        /// faces are written clockwise, the front faces of XNA.
        /// </summary>
        static void Model(string[] linie, string cel)
        {
            // MonoGame reads .obj files through its Assimp-based importer, which also takes
            // texture coordinates, groups and materials; here only v, vn and f lines are read,
            // every face goes into one mesh part, and a corner in another form, such as v/vt/vn,
            // throws because splitting it on "//" leaves no normal index.
            float[] Liczby(string l) => l.Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1)
                .Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            var pozycje = linie.Where(l => l.StartsWith("v ")).Select(Liczby).ToList();
            var normalne = linie.Where(l => l.StartsWith("vn ")).Select(Liczby).ToList();
            var wierzcholki = new List<(int, int)>();
            var indeksy = new List<ushort>();
            foreach (var sciana in linie.Where(l => l.StartsWith("f ")))
                foreach (var rog in sciana.Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1).Reverse())
                {
                    var n = rog.Split("//");
                    var klucz = (int.Parse(n[0]) - 1, int.Parse(n[1]) - 1);
                    if (!wierzcholki.Contains(klucz))
                        wierzcholki.Add(klucz);
                    indeksy.Add((ushort)wierzcholki.IndexOf(klucz));
                }
            var min = Enumerable.Range(0, 3).Select(i => pozycje.Min(p => p[i])).ToArray();
            var max = Enumerable.Range(0, 3).Select(i => pozycje.Max(p => p[i])).ToArray();
            var srodek = Enumerable.Range(0, 3).Select(i => (min[i] + max[i]) / 2).ToArray();
            var promien = pozycje.Max(p => MathF.Sqrt(Enumerable.Range(0, 3).Sum(i => (p[i] - srodek[i]) * (p[i] - srodek[i]))));

            ZapiszXnb(cel, new[] { "Model", "VertexDeclaration", "VertexBuffer", "IndexBuffer" }, w =>
            {
                w.Write(1u);
                w.Write7BitEncodedInt(0);
                for (int i = 0; i < 16; i++)
                    w.Write(i % 5 == 0 ? 1f : 0f);
                w.Write((byte)0);
                w.Write(0u);
                w.Write(1);
                w.Write7BitEncodedInt(0);
                w.Write((byte)1);
                foreach (var f in srodek.Append(promien))
                    w.Write(f);
                w.Write7BitEncodedInt(0);
                w.Write(1);
                w.Write(0);
                w.Write(wierzcholki.Count);
                w.Write(0);
                w.Write(indeksy.Count / 3);
                w.Write7BitEncodedInt(0);
                w.Write7BitEncodedInt(1);
                w.Write7BitEncodedInt(2);
                w.Write7BitEncodedInt(0);
                w.Write((byte)1);
                w.Write7BitEncodedInt(0);
            }, 2, w =>
            {
                w.Write7BitEncodedInt(3);
                w.Write(24);
                w.Write(2);
                foreach (var (przesuniecie, uzycie) in new[] { (0, VertexElementUsage.Position), (12, VertexElementUsage.Normal) })
                {
                    w.Write(przesuniecie);
                    w.Write((int)VertexElementFormat.Vector3);
                    w.Write((int)uzycie);
                    w.Write(0);
                }
                w.Write((uint)wierzcholki.Count);
                foreach (var (p, n) in wierzcholki)
                    foreach (var f in pozycje[p].Concat(normalne[n]))
                        w.Write(f);
                w.Write7BitEncodedInt(4);
                w.Write(true);
                w.Write(indeksy.Count * 2);
                foreach (var i in indeksy)
                    w.Write(i);
            });
        }
    }
}
