/*
 * Renders three boxes and a teapot in two passes each frame: first from a light's viewpoint into a
 * 1024×1024 off-screen target, then from the camera with that target bound to each effect as
 * MapaGlebi, and finally shows the target as a small preview in the corner. LoadContent sets
 * shared parameters on one loaded effect before the boxes and the teapot each take their own clone
 * of it, so every later change in Update has to be written to all four effects separately. Update
 * reacts to key presses, one step per press, and spins the middle box and the teapot about their
 * own centres every frame.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Linq;

namespace ProjektZKomponentem
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        /// <summary>
        /// Template effect; its parameters must be set before the boxes and the teapot clone it in
        /// LoadContent, because later changes to it are not copied into those clones.
        /// </summary>
        Effect efekt;
        Prostopadloscian p1;
        Prostopadloscian p2;
        Prostopadloscian p3;

        Vector3 polozenie1 = -Vector3.UnitY;
        /// <summary>
        /// Besides placing the middle box, polozenie2 is the pivot that box spins about in Update.
        /// </summary>
        Vector3 polozenie2 = new Vector3(0.0f, 0.0f, 0.7f);
        Vector3 polozenie3 = new Vector3(-1f, -0.5f, -0.5f);

        Model czajnik;
        /// <summary>
        /// Accumulated world transform of the teapot: scale, then translation, then a small
        /// rotation about polozenieCzajnika multiplied in every frame.
        /// </summary>
        Matrix czajnikWorld;
        Vector3 polozenieCzajnika = new Vector3(0.7f, 0.5f, 0.75f);
        Effect czajnikEfekt;
        
        Matrix View;
        Matrix Projection;
        Vector3 pozycjaKamery = new Vector3(0, 0, 2.5f);
        
        /// <summary>
        /// Keyboard state from the previous Update, compared with the current one so each action
        /// fires once per key press rather than every frame while the key is held.
        /// </summary>
        KeyboardState poprzedniStanKlawiatury = Keyboard.GetState();
        /// <summary>
        /// Accumulated world matrix of the middle box p2, rebuilt from itself every frame.
        /// </summary>
        Matrix szescianWorld;

        RenderTarget2D mapaGlebi;
        /// <summary>
        /// Value sent to every effect as PoprawkaGlebi; each Z press scales it by 0.99 and each X
        /// press by 1.01, so from 0.01 one Z press gives 0.0099.
        /// </summary>
        float poprawkaGlebi = 0.01f;

        /// <summary>
        /// Starts at (1.5, 1.5, 1.5); A/D and W/S move it along X and Y in steps of 0.02.
        /// </summary>
        Vector3 pozycjaZrodlaSwiatla = 1.5f * Vector3.One;

        /// <summary>
        /// Size in texels of the off-screen target created on the first Draw.
        /// </summary>
        int szerokoscMapyGlebi = 1024;
        int wysokoscMapyGlebi = 1024;

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            IsMouseVisible = true;
        }
        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // A volume 2 units high at a near distance of 1 gives a vertical field of view of 90
            // degrees, with the width scaled by the viewport aspect ratio; the far plane is at
            // 100.
            Projection = Matrix.CreatePerspective(
                2f * graphics.GraphicsDevice.Viewport.AspectRatio, 
                2, 1f, 100f);

            // Camera at (0, 0, 2.5) looking at the origin; Update later turns this view about that
            // point.
            View = Matrix.CreateLookAt(pozycjaKamery,
                Vector3.Zero,
                Vector3.Up);

            base.Initialize();
        }
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);
            efekt = Content.Load<Effect>("Efekt");
            efekt.Parameters["World"].SetValue(Matrix.Identity);

            // These shared values are copied into each clone made below; the light view-projection
            // here must match the one rebuilt in Update, or the value would change on the first
            // key press.
            efekt.Parameters["PozycjaZrodlaSwiatla"].SetValue(pozycjaZrodlaSwiatla);
            // The light looks from its position toward (1, -0.5, -0.25) with near 1 and far 10, a
            // shorter range than the camera's 1 to 100.
            efekt.Parameters["ZrodloSwiatla_ViewProjection"].SetValue(
                Matrix.CreateLookAt(pozycjaZrodlaSwiatla,
                    new Vector3(1, -0.5f, -0.25f),
                    Vector3.Up)
                * Matrix.CreatePerspective(2 * graphics.GraphicsDevice.Viewport.AspectRatio,
                    2, 1, 10));
            efekt.Parameters["MaksymalnaOdlegloscZrodlaSwiatla"].SetValue(5);
            efekt.Parameters["PozycjaKamery"].SetValue(pozycjaKamery);
            efekt.Parameters["Kamera_ViewProjection"].SetValue(View * Projection);

            //Wybieranie rodzaju cieni
            efekt.Parameters["MapowanieCieni"].SetValue(true);

            // Each box clones efekt in its constructor, so Kolor and World set here belong to that
            // box alone; p1 is a 4 × 0.1 × 2.5 slab centred one unit below the origin.
            p1 = new Prostopadloscian(this, efekt, 4, 0.1f, 2.50f, Color.Green);
            p1.Efekt.Parameters["Kolor"].SetValue(Color.Green.ToVector4());
            p1.Efekt.Parameters["World"].SetValue(Matrix.CreateTranslation(polozenie1));

            float a = 0.5f;
            // The middle box is a 0.5 cube; its world matrix is kept in szescianWorld so Update
            // can keep rotating it.
            p2 = new Prostopadloscian(this, efekt, a, a, a, Color.CornflowerBlue);
            p2.Efekt.Parameters["Kolor"].SetValue(Color.CornflowerBlue.ToVector4());
            szescianWorld = Matrix.CreateTranslation(polozenie2);
            p2.Efekt.Parameters["World"].SetValue(szescianWorld);

            p3 = new Prostopadloscian(this, efekt, 1f, 1f, 1f, Color.Green);
            p3.Efekt.Parameters["Kolor"].SetValue(Color.Green.ToVector4());
            p3.Efekt.Parameters["World"].SetValue(Matrix.CreateTranslation(polozenie3));

            // Scale comes before translation, so the teapot is halved about its own origin and
            // then moved to polozenieCzajnika.
            czajnikWorld = Matrix.CreateScale(0.5f) * Matrix.CreateTranslation(polozenieCzajnika);
            czajnik = Content.Load<Model>("teapot");
            // The teapot gets its own clone for its own colour and world matrix; assigning it to
            // every mesh part makes mesh.Draw in Rysuj use it with whatever technique Draw has
            // selected.
            czajnikEfekt = efekt.Clone();
            czajnikEfekt.Parameters["Kolor"].SetValue(Color.White.ToVector4());
            czajnikEfekt.Parameters["World"].SetValue(czajnikWorld);

            foreach (var mesh in czajnik.Meshes)
            {
                foreach (var meshPart in mesh.MeshParts)
                {
                    meshPart.Effect = czajnikEfekt;
                }
            }
        }
        protected override void UnloadContent()
        {
        }
        protected override void Update(GameTime gameTime)
        {
            GamePadState gamePadState = GamePad.GetState(PlayerIndex.One);
            if (gamePadState.Buttons.Back == ButtonState.Pressed)
                this.Exit();

            bool aktualizujKamere = true;
            KeyboardState stanKlawiatury = Keyboard.GetState();

            // Parameters below are resent only while some key is held, so with no keys down the
            // effects keep their last values.
            if (stanKlawiatury.GetPressedKeys().Count() > 0)
            {
                if (stanKlawiatury.IsKeyDown(Keys.Z) && poprzedniStanKlawiatury.IsKeyUp(Keys.Z))
                    poprawkaGlebi *= 0.99f;
                if (stanKlawiatury.IsKeyDown(Keys.X) && poprzedniStanKlawiatury.IsKeyUp(Keys.X))
                    poprawkaGlebi *= 1.01f;
                // The title is rebuilt here on each pass, and the light position is appended
                // further down.
                this.Window.Title = "Poprawka głębi: " + poprawkaGlebi;
                p1.Efekt.Parameters["PoprawkaGlebi"].SetValue(poprawkaGlebi);
                p2.Efekt.Parameters["PoprawkaGlebi"].SetValue(poprawkaGlebi);
                p3.Efekt.Parameters["PoprawkaGlebi"].SetValue(poprawkaGlebi);
                czajnikEfekt.Parameters["PoprawkaGlebi"].SetValue(poprawkaGlebi);

                float kat = 0.02f;
                // Translating by the camera position, rotating and translating back turns the view
                // about the world origin, which stays 2.5 units in front of the camera; each arrow
                // press turns it by 0.02 rad.
                View *= Matrix.CreateTranslation(pozycjaKamery);
                if (stanKlawiatury.IsKeyDown(Keys.Left) && poprzedniStanKlawiatury.IsKeyUp(Keys.Left))
                    View *= Matrix.CreateRotationY(-kat);
                if (stanKlawiatury.IsKeyDown(Keys.Right) && poprzedniStanKlawiatury.IsKeyUp(Keys.Right))
                    View *= Matrix.CreateRotationY(kat);
                if (stanKlawiatury.IsKeyDown(Keys.Up) && poprzedniStanKlawiatury.IsKeyUp(Keys.Up))
                    View *= Matrix.CreateRotationX(kat);
                if (stanKlawiatury.IsKeyDown(Keys.Down) && poprzedniStanKlawiatury.IsKeyUp(Keys.Down))
                    View *= Matrix.CreateRotationX(-kat);
                View *= Matrix.CreateTranslation(-pozycjaKamery);

                // Every effect gets the new camera matrix, since each clone holds its own copy.
                p1.Efekt.Parameters["Kamera_ViewProjection"].SetValue(View * Projection);
                p2.Efekt.Parameters["Kamera_ViewProjection"].SetValue(View * Projection);
                p3.Efekt.Parameters["Kamera_ViewProjection"].SetValue(View * Projection);
                czajnikEfekt.Parameters["Kamera_ViewProjection"].SetValue(View * Projection);

                float pos = 0.02f;
                if (stanKlawiatury.IsKeyDown(Keys.A) && poprzedniStanKlawiatury.IsKeyUp(Keys.A))
                    pozycjaZrodlaSwiatla -= Vector3.UnitX * pos;
                if (stanKlawiatury.IsKeyDown(Keys.D) && poprzedniStanKlawiatury.IsKeyUp(Keys.D))
                    pozycjaZrodlaSwiatla += Vector3.UnitX * pos;
                if (stanKlawiatury.IsKeyDown(Keys.W) && poprzedniStanKlawiatury.IsKeyUp(Keys.W))
                    pozycjaZrodlaSwiatla += Vector3.UnitY * pos;
                if (stanKlawiatury.IsKeyDown(Keys.S) && poprzedniStanKlawiatury.IsKeyUp(Keys.S))
                    pozycjaZrodlaSwiatla -= Vector3.UnitY * pos;
                this.Window.Title += ", źródło światła: " + pozycjaZrodlaSwiatla.ToString();

                p1.Efekt.Parameters["PozycjaZrodlaSwiatla"].SetValue(pozycjaZrodlaSwiatla);
                // Same light view-projection as in LoadContent, rebuilt from the moved light
                // position for each of the four effects.
                p1.Efekt.Parameters["ZrodloSwiatla_ViewProjection"].SetValue(
                Matrix.CreateLookAt(pozycjaZrodlaSwiatla,
                    new Vector3(1, -0.5f, -0.25f),
                    Vector3.Up)
                * Matrix.CreatePerspective(2 * graphics.GraphicsDevice.Viewport.AspectRatio,
                    2, 1, 10));
                p2.Efekt.Parameters["PozycjaZrodlaSwiatla"].SetValue(pozycjaZrodlaSwiatla);
                p2.Efekt.Parameters["ZrodloSwiatla_ViewProjection"].SetValue(
                    Matrix.CreateLookAt(pozycjaZrodlaSwiatla,
                        new Vector3(1, -0.5f, -0.25f),
                        Vector3.Up)
                    * Matrix.CreatePerspective(2 * graphics.GraphicsDevice.Viewport.AspectRatio,
                        2, 1, 10));
                p3.Efekt.Parameters["PozycjaZrodlaSwiatla"].SetValue(pozycjaZrodlaSwiatla);
                p3.Efekt.Parameters["ZrodloSwiatla_ViewProjection"].SetValue(
                    Matrix.CreateLookAt(pozycjaZrodlaSwiatla,
                        new Vector3(1, -0.5f, -0.25f),
                        Vector3.Up)
                    * Matrix.CreatePerspective(2 * graphics.GraphicsDevice.Viewport.AspectRatio,
                        2, 1, 10));
                czajnikEfekt.Parameters["PozycjaZrodlaSwiatla"].SetValue(pozycjaZrodlaSwiatla);
                czajnikEfekt.Parameters["ZrodloSwiatla_ViewProjection"].SetValue(
                    Matrix.CreateLookAt(pozycjaZrodlaSwiatla,
                        new Vector3(1, -0.5f, -0.25f),
                        Vector3.Up)
                    * Matrix.CreatePerspective(2 * graphics.GraphicsDevice.Viewport.AspectRatio,
                        2, 1, 10));
            }
            // Saved after all comparisons so the next frame can detect new presses.
            poprzedniStanKlawiatury = stanKlawiatury;
            
            // aktualizujKamere is always true here, so this block runs every frame.
            if (aktualizujKamere)
            {
                // Angles follow the frame time: a 16 ms frame gives 16/1500 ≈ 0.0107 rad about X
                // and 16/2000 = 0.008 rad about Y.
                Matrix rotacja = Matrix.CreateRotationX(gameTime.ElapsedGameTime.Milliseconds / 1500f) *
                    Matrix.CreateRotationY(gameTime.ElapsedGameTime.Milliseconds / 2000f);
                // Moving to the origin, rotating and moving back spins the box in place about
                // polozenie2 instead of swinging it around the world origin.
                szescianWorld *= Matrix.CreateTranslation(-polozenie2);
                szescianWorld *= rotacja;
                szescianWorld *= Matrix.CreateTranslation(polozenie2);
                p2.Efekt.Parameters["World"].SetValue(szescianWorld);

                czajnikWorld *= Matrix.CreateTranslation(-polozenieCzajnika);
                // The teapot turns by fixed angles each frame, 0.01 rad about Y and 0.005 rad
                // about Z, whatever the elapsed time, again about its own position.
                czajnikWorld *= Matrix.CreateRotationY(0.01f) * Matrix.CreateRotationZ(0.005f);
                czajnikWorld *= Matrix.CreateTranslation(polozenieCzajnika);
                czajnikEfekt.Parameters["World"].SetValue(czajnikWorld);
            }


            // Game1 calls Update and Draw on the boxes itself rather than through the Components
            // collection.
            p1.Update(gameTime);
            p2.Update(gameTime);
            p3.Update(gameTime);

            base.Update(gameTime);
        }
        /// <summary>
        /// Draws all four objects with whatever technique each effect currently holds, so Draw
        /// calls it once per pass after switching techniques.
        /// </summary>
        private void Rysuj(GameTime gameTime)
        {
            p1.Draw(gameTime);
            p2.Draw(gameTime);
            p3.Draw(gameTime);
            foreach (var mesh in czajnik.Meshes)
            {
                mesh.Draw();
            }
        }
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice gd = GraphicsDevice;

            // Created on the first Draw, when the device is ready; Depth24 gives this pass its own
            // depth buffer while rendering into the Vector4 surface.
            if (mapaGlebi == null) mapaGlebi = new RenderTarget2D(gd, szerokoscMapyGlebi, wysokoscMapyGlebi,
                false, SurfaceFormat.Vector4, DepthFormat.Depth24);

            // Techniques are looked up by name, so each of the four effects must define both this
            // one and Technika_Rysowanie.
            var technika = "Technika_MapaGlebi";
            p1.Efekt.CurrentTechnique = p1.Efekt.Techniques[technika];
            p2.Efekt.CurrentTechnique = p2.Efekt.Techniques[technika];
            p3.Efekt.CurrentTechnique = p3.Efekt.Techniques[technika];
            czajnikEfekt.CurrentTechnique = czajnikEfekt.Techniques[technika];
            // First pass renders every object from the light into the depth map using the light's
            // view-projection; white, the farthest depth, is left where nothing is drawn.
            gd.SetRenderTarget(mapaGlebi);
            gd.Clear(Color.White);
            Rysuj(gameTime);

            // The target is unbound before it is set as a texture for the second pass.
            gd.SetRenderTarget(null);
            p1.Efekt.Parameters["MapaGlebi"].SetValue(mapaGlebi);
            p2.Efekt.Parameters["MapaGlebi"].SetValue(mapaGlebi);
            p3.Efekt.Parameters["MapaGlebi"].SetValue(mapaGlebi);
            czajnikEfekt.Parameters["MapaGlebi"].SetValue(mapaGlebi);

            technika = "Technika_Rysowanie";
            p1.Efekt.CurrentTechnique = p1.Efekt.Techniques[technika];
            p2.Efekt.CurrentTechnique = p2.Efekt.Techniques[technika];
            p3.Efekt.CurrentTechnique = p3.Efekt.Techniques[technika];
            czajnikEfekt.CurrentTechnique = czajnikEfekt.Techniques[technika];
            // Clears the back buffer to black after returning from the off-screen target.
            gd.Clear(Color.Black);
            Rysuj(gameTime);

            // The sprite batch reuses the device's current states and draws the off-screen target
            // as a 128×128 preview in the top-left corner.
            spriteBatch.Begin(SpriteSortMode.Texture, gd.BlendState, gd.SamplerStates[0],
                gd.DepthStencilState, gd.RasterizerState);
            spriteBatch.Draw(mapaGlebi, new Rectangle(0, 0, 128, 128), Color.White);
            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
