/*
 * Builds an axis-aligned box centred on its local origin as 24 vertices, four per face, so each
 * face carries its own normal, colour and texture corners, and uploads them once to a vertex
 * buffer. Every box clones the effect it is given, so callers set world, colour and other
 * parameters through the Efekt property per box and choose its CurrentTechnique before calling
 * Draw. Draw then applies each pass and draws the six faces as separate two-triangle strips.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ProjektZKomponentem
{
    struct VertexPositionColorNormal : IVertexType
    {
        public Vector3 Position;
        public Color Color;
        public Vector3 Normal;

        public VertexPositionColorNormal(Vector3 position, Color color, Vector3 normal)
        {
            Position = position;
            Color = color;
            Normal = normal;
        }
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
        (
            new VertexElement(0, VertexElementFormat.Vector3,
                VertexElementUsage.Position, 0),
            new VertexElement(12, VertexElementFormat.Color,
                VertexElementUsage.Color, 0),
             new VertexElement(16, VertexElementFormat.Vector3,
                VertexElementUsage.Normal, 0)

        );
        VertexDeclaration IVertexType.VertexDeclaration => VertexDeclaration;
    }
    /// <summary>
    /// Vertex with position, packed colour, normal and texture coordinate; the fields must stay in
    /// this order because the buffer data is copied from the struct as laid out.
    /// </summary>
    struct VertexPositionColorNormalTexture : IVertexType
    {
        public Vector3 Position;
        public Color Color;
        public Vector3 Normal;
        public Vector2 TextureCoordinate;
        public VertexPositionColorNormalTexture(Vector3 position, Color color, Vector3 normal, Vector2 textureCoordinate)
        {
            Position = position;
            Color = color;
            Normal = normal;
            TextureCoordinate = textureCoordinate;
        }
        /// <summary>
        /// Offsets follow field sizes: a Vector3 takes 12 bytes and a Color 4 packed bytes, so
        /// Normal starts at 16 and the Vector2 at 28, giving 36 bytes per vertex.
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
        (
            new VertexElement(0, VertexElementFormat.Vector3,
                VertexElementUsage.Position, 0),
            new VertexElement(12, VertexElementFormat.Color,
                VertexElementUsage.Color, 0),
            new VertexElement(16, VertexElementFormat.Vector3,
                VertexElementUsage.Normal, 0),
            new VertexElement(28, VertexElementFormat.Vector2,
                VertexElementUsage.TextureCoordinate, 0)

        );
        VertexDeclaration IVertexType.VertexDeclaration => VertexDeclaration;
    }
    public class Prostopadloscian : DrawableGameComponent
    {
        GraphicsDevice gd;
        Effect efekt;


        VertexBuffer buforWerteksów;
        /// <summary>
        /// Exposes the box's own cloned effect; replacing it changes what Draw applies.
        /// </summary>
        public Effect Efekt { get => efekt; set => efekt = value; }

        /// <summary>
        /// dx, dy and dz are full edge lengths; a null kolor gives each pair of opposite faces its
        /// own default colour.
        /// </summary>
        public Prostopadloscian(Game game, Effect efekt, float dx, float dy, float dz, Color? kolor) : base(game)
        {
            // Halved to half-extents, so a width of 4 puts the corners at x = ±2.
            dx /= 2;
            dy /= 2;
            dz /= 2;
            gd = game.GraphicsDevice;
            // Cloned so each box keeps its own parameter values even when several boxes are built
            // from one effect.
            this.efekt = efekt.Clone();
            // Corners 0–3 lie on the +z face and 4–7 on the −z face, each going counter-clockwise
            // from bottom-left as seen from +z.
            var p = new Vector3[]{
                new Vector3(-dx,-dy,+dz),//0
                new Vector3(+dx,-dy,+dz),//1
                new Vector3(+dx,+dy,+dz),//2
                new Vector3(-dx,+dy,+dz),//3
                new Vector3(-dx,-dy,-dz),//4
                new Vector3(+dx,-dy,-dz),//5
                new Vector3(+dx,+dy,-dz),//6
                new Vector3(-dx,+dy,-dz)//7
            };
            // Texture corners named for the corner of a face they mark, with (0, 0) at
            // bottom-left.
            Vector2 bl = new Vector2(0, 0);
            Vector2 tl = new Vector2(0, 1);
            Vector2 br = new Vector2(1, 0);
            Vector2 tr = new Vector2(1, 1);




            // Opposite faces share a colour: front and back use colorFront, top and bottom
            // colorTop, left and right colorLeft.
            var colorFront = kolor ?? Color.Cyan;
            var colorTop = kolor ?? Color.Magenta;
            var colorLeft = kolor ?? Color.Yellow;

            // Each face lists its four vertices in triangle-strip order, so vertices i*4 to i*4+3
            // form two triangles sharing the middle edge; changing the order inside a face would
            // make its strip cross over itself.
            var vertices = new VertexPositionColorNormalTexture[]
            {
                //Front
                new VertexPositionColorNormalTexture(p[3],colorFront,Vector3.UnitZ,tl),//TL
                new VertexPositionColorNormalTexture(p[2],colorFront,Vector3.UnitZ,tr),//TR
                new VertexPositionColorNormalTexture(p[0],colorFront,Vector3.UnitZ,bl),//BL
                new VertexPositionColorNormalTexture(p[1],colorFront,Vector3.UnitZ,br),//BR
                //Back
                new VertexPositionColorNormalTexture(p[7],colorFront,-Vector3.UnitZ,bl),//BL
                new VertexPositionColorNormalTexture(p[4],colorFront,-Vector3.UnitZ,tl),//TL
                new VertexPositionColorNormalTexture(p[6],colorFront,-Vector3.UnitZ,br),//BR
                new VertexPositionColorNormalTexture(p[5],colorFront,-Vector3.UnitZ,tr),//TR
                //top
                new VertexPositionColorNormalTexture(p[3],colorTop,Vector3.UnitY,bl),//BL
                new VertexPositionColorNormalTexture(p[7],colorTop,Vector3.UnitY,tl),//TL
                new VertexPositionColorNormalTexture(p[2],colorTop,Vector3.UnitY,br),//BR
                new VertexPositionColorNormalTexture(p[6],colorTop,Vector3.UnitY,tr),//TR
                //bottom
                new VertexPositionColorNormalTexture(p[0],colorTop,-Vector3.UnitY,bl),//BL
                new VertexPositionColorNormalTexture(p[1],colorTop,-Vector3.UnitY,tl),//TL
                new VertexPositionColorNormalTexture(p[4],colorTop,-Vector3.UnitY,br),//BR
                new VertexPositionColorNormalTexture(p[5],colorTop,-Vector3.UnitY,tr),//TR
                //left
                new VertexPositionColorNormalTexture(p[3],colorLeft,-Vector3.UnitX,bl),//BL
                new VertexPositionColorNormalTexture(p[0],colorLeft,-Vector3.UnitX,tl),//TL
                new VertexPositionColorNormalTexture(p[7],colorLeft,-Vector3.UnitX,br),//BR
                new VertexPositionColorNormalTexture(p[4],colorLeft,-Vector3.UnitX,tr),//TR
                //right
                new VertexPositionColorNormalTexture(p[1],colorLeft,Vector3.UnitX,bl),//BL
                new VertexPositionColorNormalTexture(p[2],colorLeft,Vector3.UnitX,tl),//TL
                new VertexPositionColorNormalTexture(p[5],colorLeft,Vector3.UnitX,br),//BR
                new VertexPositionColorNormalTexture(p[6],colorLeft,Vector3.UnitX,tr),//TR

            };

            // vertices.Count() is 24; WriteOnly fits a buffer filled once here and never read back
            // on the CPU.
            buforWerteksów = new VertexBuffer(gd, VertexPositionColorNormalTexture.VertexDeclaration,
                vertices.Count(), BufferUsage.WriteOnly);
            buforWerteksów.SetData(vertices);
        }

        public override void Initialize()
        {
            base.Initialize();
        }
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }
        public override void Draw(GameTime gameTime)
        {
            // Binding the buffer before the passes lets each DrawPrimitives call address it by
            // start vertex.
            gd.SetVertexBuffer(buforWerteksów);
            foreach (var pass in efekt.CurrentTechnique.Passes)
            {
                pass.Apply();
                // Six faces, each drawn as a strip of 2 triangles starting at vertex i*4; face 2,
                // the top, starts at vertex 8.
                for (var i = 0; i < 6; i++)

                    gd.DrawPrimitives(PrimitiveType.TriangleStrip, i * 4, 2);

            }

            base.Draw(gameTime);
        }
    }

}
