using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace ProjektZKomponentem.Testy
{
    /// <summary>The real Game1, watched: it counts its frames and hands out its back buffer on request.</summary>
    public class ObserwowanaGra : Game1
    {
        public volatile int Klatki;
        Color[] zamowionaKlatka;
        readonly ManualResetEventSlim klatkaGotowa = new ManualResetEventSlim();

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            Klatki++;
        }

        protected override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            if (zamowionaKlatka != null)
            {
                GraphicsDevice.GetBackBufferData(zamowionaKlatka);
                zamowionaKlatka = null;
                klatkaGotowa.Set();
            }
        }

        /// <summary>Waits n frames, then returns the next drawn frame, row by row (800 wide).</summary>
        public Color[] Klatka(int n = 5)
        {
            Czekaj(n);
            var piksele = new Color[800 * 480];
            klatkaGotowa.Reset();
            zamowionaKlatka = piksele;
            Assert.True(klatkaGotowa.Wait(TimeSpan.FromSeconds(30)), "no frame drawn");
            return piksele;
        }

        public void Czekaj(int n)
        {
            int cel = Klatki + n;
            var koniec = DateTime.UtcNow.AddSeconds(30);
            while (Klatki < cel && DateTime.UtcNow < koniec)
                Thread.Sleep(5);
            Assert.True(Klatki >= cel, "the game stopped updating");
        }
    }

    /// <summary>
    /// One game run for all tests: MonoGame cannot start a second Game in one process. It runs on its
    /// own thread; the tests drive it through the SDL2 that MonoGame has loaded.
    /// </summary>
    public class GraFixture : IDisposable
    {
        public ObserwowanaGra Gra;
        public readonly Thread Watek;

        public GraFixture()
        {
            var utworzona = new ManualResetEventSlim();
            Watek = new Thread(() =>
            {
                using (Gra = new ObserwowanaGra())
                {
                    utworzona.Set();
                    Gra.Run();
                }
            });
            Watek.Start();
            utworzona.Wait();
            Gra.Czekaj(10);
        }

        public void Dispose()
        {
            if (Watek.IsAlive)
                Gra.Exit();
            Watek.Join(TimeSpan.FromSeconds(30));
        }
    }

    /// <summary>Runs a class's tests in the order they are written: the last one ends the game.</summary>
    public class KolejnoscDeklaracji : ITestCaseOrderer
    {
        public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase =>
            testCases.OrderBy(t => ((IReflectionMethodInfo)t.TestMethod.Method).MethodInfo.MetadataToken);
    }

    static class Sdl
    {
        const string Biblioteka = "libSDL2-2.0.so.0";
        public const int Z = 'z', X = 'x', W = 'w', D = 'd', Prawo = 0x4000004F, Lewo = 0x40000050;

        [DllImport(Biblioteka)] static extern int SDL_PushEvent(byte[] zdarzenie);
        [DllImport(Biblioteka)] public static extern int SDL_JoystickAttachVirtual(int typ, int osie, int przyciski, int kapelusze);
        [DllImport(Biblioteka)] public static extern IntPtr SDL_JoystickOpen(int indeks);
        [DllImport(Biblioteka)] public static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int przycisk, byte stan);

        /// <summary>An SDL_KEYDOWN or SDL_KEYUP event for a key code.</summary>
        public static void Klawisz(int kod, bool wcisniety)
        {
            var zdarzenie = new byte[56];
            BitConverter.GetBytes(wcisniety ? 0x300 : 0x301).CopyTo(zdarzenie, 0);
            zdarzenie[12] = (byte)(wcisniety ? 1 : 0);
            BitConverter.GetBytes(kod).CopyTo(zdarzenie, 20);
            Assert.Equal(1, SDL_PushEvent(zdarzenie));
        }

        /// <summary>Holds a key down for some frames, then lets it go.</summary>
        public static void Nacisnij(ObserwowanaGra gra, int kod, int klatki = 3)
        {
            Klawisz(kod, true);
            gra.Czekaj(klatki);
            Klawisz(kod, false);
            gra.Czekaj(3);
        }
    }
}
