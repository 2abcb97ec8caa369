// Stand-in for Jotunn's RenderManager (Jotunn.Managers): renders a prefab into an icon sprite. The
// stand-in draws nothing, so a render is a blank (transparent) sprite of the requested size; with no
// graphics device (headless) there is no render at all (null).
using UnityEngine;

namespace Jotunn.Managers
{
    public class RenderManager
    {
        private static RenderManager _instance;

        public static RenderManager Instance => _instance ??= new RenderManager();

        public class RenderRequest
        {
            public GameObject Target { get; }
            public int Width { get; set; } = 128;
            public int Height { get; set; } = 128;
            public Quaternion Rotation { get; set; } = Quaternion.identity;
            public bool UseCache { get; set; } = true;

            public RenderRequest(GameObject target)
            {
                Target = target;
            }
        }

        public Sprite Render(RenderRequest renderRequest)
        {
            if (renderRequest == null || renderRequest.Target == null) return null;
            if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null) return null;
            int width = Mathf.Max(1, renderRequest.Width), height = Mathf.Max(1, renderRequest.Height);
            var texture = new Texture2D(width, height, TextureFormat.RGBA32, false) { name = renderRequest.Target.name + "_Icon" };
            texture.SetPixels(new Color[width * height]);
            texture.Apply();
            return Sprite.Create(texture, new Rect(0f, 0f, width, height), new Vector2(0.5f, 0.5f), 100f);
        }
    }
}
