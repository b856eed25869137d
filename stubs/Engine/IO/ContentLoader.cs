// Stand-in for the engine's content loader (DRARAVAN.IO): reads the plain files in Content/ in place of built .xnb assets.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using DRARAVAN.Avatars;
using DRARAVAN.Drawing;
using DRARAVAN.Drawing.Animation;
using DRARAVAN.Drawing.Collision;
using DRARAVAN.Drawing.Particles;
using StbTrueTypeSharp;

namespace DRARAVAN.IO
{
    /// <summary>
    /// Textures are &lt;name&gt;.png; fonts are XNA .spritefont descriptions rasterised from the system's TTF;
    /// models are bone-only placeholders whose bones and "Take 001" keyframes come from &lt;name&gt;.txt if present;
    /// BaseCol.txt lists the collision triangles. Particle effects are blank but for the "Setting seconds" lines
    /// of &lt;name&gt;.txt (EmmissionTime, ParticleLifeTime); avatar animations are blank.
    /// </summary>
    public class ContentLoader : ContentManager
    {
        private readonly Dictionary<string, object> _assets = new Dictionary<string, object>();

        public ContentLoader(IServiceProvider serviceProvider, string rootDirectory)
            : base(serviceProvider, rootDirectory)
        {
        }

        private GraphicsDevice Device
        {
            get { return ((IGraphicsDeviceService)ServiceProvider.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice; }
        }

        public override T Load<T>(string assetName)
        {
            string name = assetName.Replace('\\', '/');
            object asset;
            if (!_assets.TryGetValue(name, out asset))
            {
                if (typeof(T) == typeof(Texture2D))
                    asset = Texture2D.FromFile(Device, FilePath(name, ".png"));
                else if (typeof(T) == typeof(SpriteFont))
                    asset = LoadFont(name);
                else if (typeof(T) == typeof(Model))
                    asset = LoadModel(name);
                else if (typeof(T) == typeof(BSPTree))
                    asset = new BSPTree(ReadRows(name).Select(r => new Triangle3D(new Vector3(r[0], r[1], r[2]),
                        new Vector3(r[3], r[4], r[5]), new Vector3(r[6], r[7], r[8]))).ToList());
                else if (typeof(T) == typeof(ParticleEffect))
                    asset = LoadParticleEffect(name);
                else if (typeof(T) == typeof(CustomAvatarAnimationData))
                    asset = new CustomAvatarAnimationData(Path.GetFileName(name), TimeSpan.FromSeconds(1), new List<AvatarKeyFrame>());
                else
                    return base.Load<T>(assetName);
                _assets[name] = asset;
            }
            return (T)asset;
        }

        private string FilePath(string name, string extension)
        {
            return Path.Combine(AppContext.BaseDirectory, RootDirectory, name + extension);
        }

        /// <summary>The data lines of &lt;name&gt;.txt, split at spaces ('#' starts a comment line).</summary>
        private IEnumerable<string[]> ReadLines(string name)
        {
            string path = FilePath(name, ".txt");
            if (!File.Exists(path))
                return Enumerable.Empty<string[]>();
            return File.ReadAllLines(path).Where(l => l.Trim().Length > 0 && !l.StartsWith("#"))
                .Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries));
        }

        private static float Number(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }

        private IEnumerable<float[]> ReadRows(string name)
        {
            return ReadLines(name).Select(f => f.Select(Number).ToArray());
        }

        private ParticleEffect LoadParticleEffect(string name)
        {
            ParticleEffect effect = new ParticleEffect();
            foreach (string[] f in ReadLines(name))
                typeof(ParticleEffect).GetProperty(f[0]).SetValue(effect, TimeSpan.FromSeconds(Number(f[1])));
            return effect;
        }

        /// <summary>
        /// A root bone plus one child bone per "name x y z" line; "seconds x y z lookX lookY lookZ" lines are
        /// keyframes of the root bone in a clip "Take 001" put into Tag as SkinningData.
        /// </summary>
        private Model LoadModel(string name)
        {
            List<ModelBone> bones = new List<ModelBone>() { new ModelBone() { Name = "Root", Transform = Matrix.Identity } };
            List<AvatarKeyFrame> keys = new List<AvatarKeyFrame>();
            TimeSpan length = TimeSpan.Zero;
            foreach (string[] f in ReadLines(name))
            {
                float[] v = f.Skip(1).Select(Number).ToArray();
                Vector3 position = new Vector3(v[0], v[1], v[2]);
                if (f.Length == 4)
                {
                    ModelBone bone = new ModelBone() { Name = f[0], Index = bones.Count, Parent = bones[0], Transform = Matrix.CreateTranslation(position) };
                    bones[0].AddChild(bone);
                    bones.Add(bone);
                }
                else
                {
                    length = TimeSpan.FromSeconds(Number(f[0]));
                    keys.Add(new AvatarKeyFrame(0, length,
                        Matrix.CreateWorld(position, new Vector3(v[3], v[4], v[5]) - position, Vector3.Up)));
                }
            }
            Model model = new Model(Device, bones, new List<ModelMesh>());
            model.Root = bones[0];
            if (keys.Count > 0)
            {
                List<Matrix> pose = bones.Select(b => b.Transform).ToList();
                model.Tag = new SkinningData(new Dictionary<string, AnimationClip>() { { "Take 001", new AnimationClip(length, keys) } },
                    pose, bones.Select(b => b.Parent == null ? -1 : 0).ToList());
            }
            return model;
        }

        /// <summary>
        /// Reads an XNA .spritefont description and rasterises its character regions from the system's TTF
        /// (FontName without spaces, "-Bold" for a bold Style) at Size points, 96 dpi.
        /// </summary>
        private SpriteFont LoadFont(string name)
        {
            XElement desc = XDocument.Load(FilePath(name, ".spritefont"), LoadOptions.PreserveWhitespace).Root.Descendants("Asset").First();
            string fontFile = desc.Element("FontName").Value.Replace(" ", "") + (desc.Element("Style").Value.Contains("Bold") ? "-Bold" : "") + ".ttf";
            byte[] ttf = File.ReadAllBytes(Directory.GetFiles("/usr/share/fonts", fontFile, SearchOption.AllDirectories)[0]);
            List<char> characters = desc.Descendants("CharacterRegion")
                .SelectMany(r => Enumerable.Range(r.Element("Start").Value[0], r.Element("End").Value[0] + 1 - r.Element("Start").Value[0]))
                .Distinct().OrderBy(c => c).Select(c => (char)c).ToList();

            // Font metrics from the 'head' and 'hhea' tables, in font units.
            int head, hhea;
            using (StbTrueType.stbtt_fontinfo info = StbTrueType.CreateFont(ttf, 0))
            {
                head = info.head;
                hhea = info.hhea;
            }
            Func<int, short> read = o => (short)(ttf[o] << 8 | ttf[o + 1]);
            float scale = Number(desc.Element("Size").Value) * 96f / 72f / (ushort)read(head + 18);
            int ascent = read(hhea + 4), descent = read(hhea + 6), lineGap = read(hhea + 8);

            int first = characters[0];
            StbTrueType.stbtt_bakedchar[] baked = new StbTrueType.stbtt_bakedchar[characters[characters.Count - 1] - first + 1];
            int size = 64;
            byte[] pixels;
            do
            {
                // The atlas doubles until the last glyph fits (a glyph that did not fit is left all zero).
                size *= 2;
                pixels = new byte[size * size];
                StbTrueType.stbtt_BakeFontBitmap(ttf, 0, scale * (ascent - descent), pixels, size, size, first, baked.Length, baked);
            }
            while (baked[baked.Length - 1].xadvance == 0);
            Texture2D texture = new Texture2D(Device, size, size);
            texture.SetData(pixels.Select(a => a * 0x01010101u).ToArray());

            List<Rectangle> bounds = new List<Rectangle>(), cropping = new List<Rectangle>();
            List<Vector3> kerning = new List<Vector3>();
            int lineSpacing = (int)Math.Round(scale * (ascent - descent + lineGap));
            foreach (char c in characters)
            {
                StbTrueType.stbtt_bakedchar g = baked[c - first];
                bounds.Add(new Rectangle(g.x0, g.y0, g.x1 - g.x0, g.y1 - g.y0));
                cropping.Add(new Rectangle((int)Math.Round(g.xoff), (int)Math.Round(scale * ascent + g.yoff), (int)Math.Round(g.xadvance), lineSpacing));
                kerning.Add(new Vector3(0, g.xadvance, 0));
            }
            XElement defaultCharacter = desc.Element("DefaultCharacter");
            return new SpriteFont(texture, bounds, cropping, characters, lineSpacing, Number(desc.Element("Spacing").Value), kerning,
                defaultCharacter == null ? (char?)null : defaultCharacter.Value[0]);
        }
    }
}
