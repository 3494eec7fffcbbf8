using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;

namespace ProjektZKomponentem.Testy
{
    [TestCaseOrderer("ProjektZKomponentem.Testy.KolejnoscDeklaracji", "ProjektZKomponentem.Testy")]
    public class TestyGry : IClassFixture<GraFixture>
    {
        readonly GraFixture fixture;
        readonly ObserwowanaGra gra;

        public TestyGry(GraFixture fixture)
        {
            this.fixture = fixture;
            gra = fixture.Gra;
        }

        static Color Piksel(Color[] klatka, int x, int y) => klatka[y * 800 + x];

        [Fact]
        public void Start_PokazujeMapeGlebiIPodlogeWSwietleICieniu()
        {
            var klatka = gra.Klatka();

            var podglad = Enumerable.Range(0, 128 * 128).Select(i => Piksel(klatka, i % 128, i / 128)).ToList();
            Assert.All(podglad, p => Assert.True(p.R == p.G && p.G == p.B, $"not grey: {p}"));
            Assert.True(podglad.Select(p => p.R).Distinct().Count() > 20, "the depth-map preview is flat");
            // Where nothing is drawn, the depth map keeps its clear: white, the farthest depth.
            Assert.Equal(Color.White, Piksel(klatka, 127, 0));

            // With the light at (1.5, 1.5, 1.5), the floor at (245, 322) on the screen, (-1.8, -0.95, -0.28),
            // lies in the box's shadow, and at (301, 345), below the turning cube's centre, in the cube's
            // at any angle. So does the box's front at (305, 318), though the box is drawn after the cube
            // into the depth map. Around (500, 345) the floor lies far from every shadow, free of shadow acne.
            var swiatlo = Enumerable.Range(0, 400).Select(i => Piksel(klatka, 490 + i % 20, 335 + i / 20)).MinBy(p => p.G);
            Assert.True(swiatlo.R < 5 && swiatlo.B < 5 && swiatlo.G > 80, $"no lit floor: {swiatlo}");
            foreach (var cien in new[] { Piksel(klatka, 245, 322), Piksel(klatka, 301, 345), Piksel(klatka, 305, 318) })
                Assert.True(cien.R < 5 && cien.B < 5 && cien.G > 10 && cien.G < swiatlo.G / 2, $"shadow {cien}, lit floor {swiatlo}");
        }

        [Fact]
        public void ZiX_ZmieniajaPoprawkeGlebiRazNaNacisniecie()
        {
            Sdl.Nacisnij(gra, Sdl.Z);
            Assert.Equal("Poprawka głębi: 0.0099, źródło światła: {X:1.5 Y:1.5 Z:1.5}", gra.Window.Title);

            Sdl.Nacisnij(gra, Sdl.X, 30);
            Assert.StartsWith("Poprawka głębi: 0.009999,", gra.Window.Title);
        }

        [Fact]
        public void DiW_PrzesuwajaZrodloSwiatla()
        {
            Sdl.Nacisnij(gra, Sdl.D);
            Sdl.Nacisnij(gra, Sdl.W);
            Assert.EndsWith("źródło światła: {X:1.52 Y:1.52 Z:1.5}", gra.Window.Title);
        }

        /// <summary>The floor's left edge near the camera, where a turn moves it most, over rows 360 to 399.</summary>
        double KrawedzPodlogi()
        {
            var klatka = gra.Klatka();
            return Enumerable.Range(360, 40).Average(y => Enumerable.Range(0, 800).First(x => Piksel(klatka, x, y).G > 10));
        }

        [Fact]
        public void Strzalki_ObracajaWidokRazNaNacisniecie()
        {
            double start = KrawedzPodlogi();
            Sdl.Nacisnij(gra, Sdl.Lewo);
            double jeden = KrawedzPodlogi() - start;
            Sdl.Nacisnij(gra, Sdl.Lewo);
            Sdl.Nacisnij(gra, Sdl.Lewo);
            double trzy = KrawedzPodlogi() - start;
            for (int i = 0; i < 3; i++)
                Sdl.Nacisnij(gra, Sdl.Prawo);
            double powrot = KrawedzPodlogi() - start;

            Assert.True(Math.Abs(jeden) >= 2, $"one press moved the floor by {jeden} px");
            Assert.InRange(trzy / jeden, 2.5, 3.5);
            Assert.InRange(powrot, -0.5, 0.5);
        }

        [Fact]
        public void WsteczNaPadzie_KonczyGre()
        {
            // SDL's virtual game controller stands in for a pad; its button 4 is Back.
            int indeks = Sdl.SDL_JoystickAttachVirtual(1, 6, 15, 0);
            Assert.True(indeks >= 0, "no virtual controller");
            Assert.Equal(0, Sdl.SDL_JoystickSetVirtualButton(Sdl.SDL_JoystickOpen(indeks), 4, 1));
            Assert.True(fixture.Watek.Join(TimeSpan.FromSeconds(30)), "Run did not return");
        }
    }
}
