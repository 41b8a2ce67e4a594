// Stand-in for Unity's art assets (textures, sprites, materials, shaders, meshes, clips, fonts): blank objects that hold their values and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        internal int _width;
        internal int _height;

        protected Texture()
        {
        }

        public virtual int width
        {
            get => _width;
            set => _width = value;
        }

        public virtual int height
        {
            get => _height;
            set => _height = value;
        }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    // Holds its pixels (blank, clear) so that SetPixels/GetPixels/ReadPixels round-trip.
    public class Texture2D : Texture
    {
        private Color[] _pixels;

        internal Texture2D()
            : this(1, 1)
        {
        }

        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.RGBA32, true, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
            : this(width, height, textureFormat, mipChain, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            _width = Math.Max(1, width);
            _height = Math.Max(1, height);
            format = textureFormat;
            _pixels = new Color[_width * _height];
        }

        public TextureFormat format { get; private set; }

        /// <summary>
        /// Out-of-range coordinates are always clamped to the edge here, whatever wrapMode says;
        /// Unity clamps or repeats them according to the texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => _pixels[Mathf.Clamp(y, 0, _height - 1) * _width + Mathf.Clamp(x, 0, _width - 1)];

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && x < _width && y >= 0 && y < _height)
            {
                _pixels[y * _width + x] = color;
            }
        }

        public Color[] GetPixels() => (Color[])_pixels.Clone();

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
            {
                for (int i = 0; i < blockWidth; i++)
                {
                    block[j * blockWidth + i] = GetPixel(x + i, y + j);
                }
            }
            return block;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != _pixels.Length)
            {
                throw new ArgumentException("Texture2D.SetPixels: array size does not match the texture (" + _width + "x" + _height + ")");
            }
            colors.CopyTo(_pixels, 0);
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
            {
                for (int i = 0; i < blockWidth; i++)
                {
                    SetPixel(x + i, y + j, colors[j * blockWidth + i]);
                }
            }
        }

        public Color32[] GetPixels32() => Array.ConvertAll(_pixels, c => (Color32)c);

        /// <summary>
        /// Unity uploads the pixels to the GPU here; this stub does nothing, since its pixel reads
        /// already see each SetPixel and SetPixels at once.
        /// </summary>
        public void Apply()
        {
        }

        /// <summary>
        /// Both arguments are ignored: with makeNoLongerReadable true, Unity makes later pixel
        /// reads fail, but this texture stays readable.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false)
        {
        }

        // Copies from RenderTexture.active (whose pixels are what Graphics.Blit put there).
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            RenderTexture active = RenderTexture.active;
            for (int j = 0; j < (int)source.height; j++)
            {
                for (int i = 0; i < (int)source.width; i++)
                {
                    // With no active render texture, Unity reads from the screen; this stub writes
                    // clear pixels instead.
                    Color c = active != null ? active.GetPixel((int)source.x + i, (int)source.y + j) : Color.clear;
                    SetPixel(destX + i, destY + j, c);
                }
            }
        }

        public bool Resize(int width, int height)
        {
            _width = Math.Max(1, width);
            _height = Math.Max(1, height);
            _pixels = new Color[_width * _height];
            return true;
        }
    }

    public class Texture3D : Texture
    {
        private Color[] _pixels;

        internal Texture3D()
            : this(1, 1, 1, TextureFormat.RGBA32, false)
        {
        }

        public Texture3D(int width, int height, int depth, TextureFormat format, bool mipChain)
        {
            _width = Math.Max(1, width);
            _height = Math.Max(1, height);
            this.depth = Math.Max(1, depth);
            this.format = format;
            _pixels = new Color[_width * _height * this.depth];
        }

        public int depth { get; }
        public TextureFormat format { get; }

        public Color[] GetPixels() => (Color[])_pixels.Clone();

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != _pixels.Length)
            {
                throw new ArgumentException("Texture3D.SetPixels: array size does not match the texture");
            }
            colors.CopyTo(_pixels, 0);
        }

        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false)
        {
        }
    }

    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> _temporaryPool = new List<RenderTexture>();
        private Color[] _pixels;

        internal RenderTexture()
            : this(256, 256, 24, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(int width, int height, int depth)
            : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            _width = Math.Max(1, width);
            _height = Math.Max(1, height);
            this.depth = depth;
            this.format = format;
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
            : this(width, height, depth, format)
        {
        }

        public static RenderTexture active { get; set; }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool isCreated { get; private set; }

        public override int width
        {
            get => _width;
            set
            {
                _width = Math.Max(1, value);
                _pixels = null;
            }
        }

        public override int height
        {
            get => _height;
            set
            {
                _height = Math.Max(1, value);
                _pixels = null;
            }
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            lock (_temporaryPool)
            {
                int index = _temporaryPool.FindIndex(t => t != null && t._width == width && t._height == height && t.depth == depthBuffer && t.format == format);
                if (index >= 0)
                {
                    RenderTexture pooled = _temporaryPool[index];
                    _temporaryPool.RemoveAt(index);
                    return pooled;
                }
            }
            RenderTexture texture = new RenderTexture(width, height, depthBuffer, format);
            texture.name = "TempBuffer " + width + "x" + height;
            texture.Create();
            return texture;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null)
            {
                return;
            }
            temp.DiscardContents();
            lock (_temporaryPool)
            {
                if (!_temporaryPool.Contains(temp))
                {
                    _temporaryPool.Add(temp);
                }
            }
        }

        /// <summary>
        /// Unity allocates the texture on the GPU here; this stub only sets isCreated, so the
        /// texture reads as clear until CopyFrom gives it pixels.
        /// </summary>
        public bool Create()
        {
            isCreated = true;
            return true;
        }

        public void Release()
        {
            isCreated = false;
            _pixels = null;
        }

        public void DiscardContents() => _pixels = null;

        public void DiscardContents(bool discardColor, bool discardDepth)
        {
            if (discardColor)
            {
                _pixels = null;
            }
        }

        internal Color GetPixel(int x, int y)
        {
            if (_pixels == null || x < 0 || y < 0 || x >= _width || y >= _height)
            {
                return Color.clear;
            }
            return _pixels[y * _width + x];
        }

        // What Graphics.Blit does: the source's pixels, scaled to this size (nearest); a blank source clears.
        internal void CopyFrom(Texture source)
        {
            if (source == null)
            {
                _pixels = null;
                return;
            }
            Color[] pixels = new Color[_width * _height];
            for (int y = 0; y < _height; y++)
            {
                for (int x = 0; x < _width; x++)
                {
                    int sx = x * source.width / _width;
                    int sy = y * source.height / _height;
                    pixels[y * _width + x] = source is Texture2D t2 ? t2.GetPixel(sx, sy) : source is RenderTexture rt ? rt.GetPixel(sx, sy) : Color.clear;
                }
            }
            _pixels = pixels;
        }
    }

    public class Sprite : Object
    {
        private Sprite()
        {
            rect = new Rect(0f, 0f, 1f, 1f);
            pivot = new Vector2(0.5f, 0.5f);
            pixelsPerUnit = 100f;
        }

        private Texture2D _texture;

        // A blank sprite (missing art) has a blank texture of its size.
        public Texture2D texture
        {
            get => _texture ?? (_texture = new Texture2D((int)Math.Max(1f, rect.width), (int)Math.Max(1f, rect.height)) { name = name });
            private set => _texture = value;
        }

        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Vector4 border { get; private set; }
        public Bounds bounds => new Bounds(new Vector3((rect.width / 2f - pivot.x) / pixelsPerUnit, (rect.height / 2f - pivot.y) / pixelsPerUnit, 0f),
            new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return Create(texture, rect, pivot, pixelsPerUnit, 0, default, Vector4.zero);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            if (texture == null)
            {
                Debug.LogError("Sprite.Create: texture is null");
                return null;
            }
            // pivot is given normalized and kept in pixels, as Unity does.
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit,
                border = border,
            };
        }
    }

    public enum SpriteMeshType
    {
        FullRect,
        Tight,
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, object> _globals = new Dictionary<string, object>();
        private static readonly HashSet<string> _globalKeywords = new HashSet<string>();
        private static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();

        private Shader()
        {
        }

        public int renderQueue { get; internal set; } = 2000;
        /// <summary>
        /// Fixed at true here; Unity gives false for a shader the current platform cannot run.
        /// </summary>
        public bool isSupported => true;

        // Shaders are not files here: every name finds a blank shader of that name (the same one each time).
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            lock (_shaders)
            {
                if (!_shaders.TryGetValue(name, out Shader shader) || shader == null)
                {
                    shader = new Shader { name = name };
                    _shaders[name] = shader;
                }
                return shader;
            }
        }

        private static void SetGlobal(string name, object value)
        {
            lock (_globals)
            {
                _globals[name] = value;
            }
        }

        public static void SetGlobalFloat(string name, float value) => SetGlobal(name, value);
        public static void SetGlobalVector(string name, Vector4 value) => SetGlobal(name, value);
        public static void SetGlobalTexture(string name, Texture value) => SetGlobal(name, value);

        public static void EnableKeyword(string keyword)
        {
            lock (_globalKeywords)
            {
                _globalKeywords.Add(keyword);
            }
        }

        public static void DisableKeyword(string keyword)
        {
            lock (_globalKeywords)
            {
                _globalKeywords.Remove(keyword);
            }
        }

        public static bool IsKeywordEnabled(string keyword)
        {
            lock (_globalKeywords)
            {
                return _globalKeywords.Contains(keyword);
            }
        }
    }

    // Holds the values set on it by property name; draws nothing.
    public class Material : Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly HashSet<string> _keywords = new HashSet<string>();
        private int _renderQueue = -1;

        private Material()
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            name = source.name;
            shader = source.shader;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader { get; set; }

        public int renderQueue
        {
            get => _renderQueue >= 0 ? _renderQueue : shader != null ? shader.renderQueue : 2000;
            set => _renderQueue = value;
        }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public Texture mainTexture
        {
            get => GetTexture("_MainTex");
            set => SetTexture("_MainTex", value);
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            foreach (KeyValuePair<string, object> pair in mat._values)
            {
                _values[pair.Key] = pair.Value is Array array ? array.Clone() : pair.Value;
            }
            _keywords.UnionWith(mat._keywords);
            _renderQueue = mat._renderQueue;
        }

        private T Get<T>(string name) => _values.TryGetValue(name, out object value) && value is T t ? t : default;

        public void SetFloat(string name, float value) => _values[name] = value;
        public void SetInt(string name, int value) => _values[name] = (float)value;
        public void SetColor(string name, Color value) => _values[name] = (Vector4)value;
        public void SetVector(string name, Vector4 value) => _values[name] = value;
        public void SetMatrix(string name, Matrix4x4 value) => _values[name] = value;
        public void SetTexture(string name, Texture value) => _values[name] = value;
        public void SetFloatArray(string name, float[] values) => _values[name] = (float[])values.Clone();
        public void SetFloatArray(string name, List<float> values) => _values[name] = values.ToArray();
        public void SetColorArray(string name, Color[] values) => _values[name] = Array.ConvertAll(values, c => (Vector4)c);
        public void SetColorArray(string name, List<Color> values) => SetColorArray(name, values.ToArray());
        public void SetVectorArray(string name, Vector4[] values) => _values[name] = (Vector4[])values.Clone();
        public void SetVectorArray(string name, List<Vector4> values) => _values[name] = values.ToArray();
        public void SetMatrixArray(string name, Matrix4x4[] values) => _values[name] = (Matrix4x4[])values.Clone();
        public void SetMatrixArray(string name, List<Matrix4x4> values) => _values[name] = values.ToArray();

        public float GetFloat(string name) => Get<float>(name);
        public int GetInt(string name) => (int)Get<float>(name);
        public Color GetColor(string name) => _values.ContainsKey(name) ? (Color)Get<Vector4>(name) : Color.white;
        public Texture GetTexture(string name) => Get<Texture>(name);

        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
        public void DisableKeyword(string keyword) => _keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => _keywords.Contains(keyword);
    }

    public class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];

        public Mesh()
        {
        }

        public Vector3[] vertices
        {
            get => (Vector3[])_vertices.Clone();
            set
            {
                _vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone();
                RecalculateBounds();
            }
        }

        /// <summary>
        /// Unlike vertices, these arrays are stored and handed back as the same objects, so a later
        /// change to the caller's array shows through; Unity copies mesh arrays in and out.
        /// </summary>
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Vector2[] uv3 { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public int[] triangles { get; set; } = new int[0];
        public Bounds bounds { get; set; }
        public bool isReadable { get; private set; } = true;

        public void Clear() => Clear(true);

        /// <summary>
        /// keepVertexLayout is ignored here; Unity uses it to decide whether the vertex attribute
        /// layout survives the clear.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            _vertices = new Vector3[0];
            normals = new Vector3[0];
            tangents = new Vector4[0];
            uv = new Vector2[0];
            uv2 = new Vector2[0];
            uv3 = new Vector2[0];
            colors = new Color[0];
            triangles = new int[0];
            bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                bounds = new Bounds();
                return;
            }
            Bounds b = new Bounds(_vertices[0], Vector3.zero);
            foreach (Vector3 v in _vertices)
            {
                b.Encapsulate(v);
            }
            bounds = b;
        }

        /// <summary>
        /// Unity frees the mesh's CPU copy when markNoLongerReadable is true, so its arrays can no
        /// longer be read; this stub only clears isReadable, and vertices and the other arrays
        /// still read as before.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable)
        {
            if (markNoLongerReadable)
            {
                isReadable = false;
            }
        }
    }

    public class AudioClip : Object
    {
        private AudioClip()
        {
        }

        public float length { get; private set; }
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
    }

    public class Font : Object
    {
        public Font()
        {
        }

        public Font(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Fixed at true here; in Unity this depends on how the font asset was imported.
        /// </summary>
        public bool dynamic => true;
    }

    public class AnimationClip : Object
    {
        public AnimationClip()
        {
        }

        public float length { get; set; }
    }
}

namespace UnityEngine.U2D
{
    // Atlases are not packed here: any sprite asked for is a blank sprite of that name, kept for the next ask.
    public class SpriteAtlas : Object
    {
        private readonly Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>();

        private SpriteAtlas()
        {
        }

        public string tag => name;

        /// <summary>
        /// Unity returns a new clone of the packed sprite on each call; this stub returns the same
        /// cached Sprite object every time a name is asked for.
        /// </summary>
        public Sprite GetSprite(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            if (!_sprites.TryGetValue(name, out Sprite sprite) || sprite == null)
            {
                sprite = Sprite.Create(new Texture2D(4, 4) { name = name }, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
                sprite.name = name;
                _sprites[name] = sprite;
            }
            return sprite;
        }

        /// <summary>
        /// Only sprites already fetched through GetSprite are listed here, so a fresh atlas gives
        /// 0; Unity fills the array with clones of every sprite packed in the atlas.
        /// </summary>
        public int GetSprites(Sprite[] sprites)
        {
            int i = 0;
            foreach (Sprite sprite in _sprites.Values)
            {
                if (i >= sprites.Length)
                {
                    break;
                }
                sprites[i++] = sprite;
            }
            return i;
        }

        public int GetSprites(Sprite[] sprites, string name)
        {
            if (sprites.Length > 0)
            {
                sprites[0] = GetSprite(name);
                return 1;
            }
            return 0;
        }
    }
}
