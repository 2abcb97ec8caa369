/*
 * Builds the runtime pieces of a small workshop structure: a networked door, snap-anchor offsets,
 * roof setup, lantern lighting and materials, a bevelled timber mesh, and a two-language painted
 * sign. The door keeps its open flag in a shared ZDO integer. Any local player asks for a change
 * over an RPC, only the owning view writes it, and every client animates toward the stored value
 * each frame. Lighting, the timber mesh and the sign keep static caches, so their expensive
 * texture and mesh work happens at most once per source or language. Headless graphics devices
 * skip all texture work and fall back to the given or unchanged materials.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Jotunn.Managers;
using UnityEngine;

namespace SelnoVan.ValheimNamekeeper
{
    /// <summary>
    /// Open or closed is read only from the ZDO, never from the transform. The rotation is a local
    /// visual that each client derives from the stored value.
    /// </summary>
    internal sealed class WorkshopDoor:MonoBehaviour,Hoverable,Interactable
    {
        private const string StateKey="sn_namekeeper_door_open",RpcName="SN_NamekeeperDoor";
        /// <summary>
        /// A _visualState of -1 means no state has been seen yet, so the first frame adopts the
        /// stored state silently instead of playing an open or close sound for a door that was
        /// already in that state.
        /// </summary>
        private ZNetView _view;[SerializeField] private EffectList _openEffects,_closeEffects;private int _visualState=-1;private float _nextRegister;private bool _registered;
        /// <summary>
        /// Both effect lists may end up null if reflection fails, and PlayEffects then stays
        /// silent. The view is also looked up again in Update, so a missing parent at this point is
        /// tolerated.
        /// </summary>
        internal void Initialize(Door nativeDoor){_openEffects=ReadEffects(OpenEffectsField,nativeDoor);_closeEffects=ReadEffects(CloseEffectsField,nativeDoor);_view=GetComponentInParent<ZNetView>();}
        private static readonly System.Reflection.FieldInfo OpenEffectsField=typeof(Door).GetField("m_openEffects",System.Reflection.BindingFlags.Instance|System.Reflection.BindingFlags.NonPublic);
        private static readonly System.Reflection.FieldInfo CloseEffectsField=typeof(Door).GetField("m_closeEffects",System.Reflection.BindingFlags.Instance|System.Reflection.BindingFlags.NonPublic);
        /// <summary>
        /// A missing field, a null door or any reflection exception all yield null rather than
        /// throwing.
        /// </summary>
        private static EffectList ReadEffects(System.Reflection.FieldInfo field,Door source){try{return field!=null&&source!=null?field.GetValue(source) as EffectList:null;}catch(Exception){return null;}}
        /// <summary>
        /// Registration happens once, on the first frame the view is valid; Interact and the hover
        /// text stay inert until then. The stored int is normalised to 0 or 1, and effects play
        /// only on a real transition. The door turns at 220 degrees per second toward 100 degrees
        /// of yaw, so a full swing takes about 0.45 s.
        /// </summary>
        private void Update(){if(_view==null)_view=GetComponentInParent<ZNetView>();if(_view==null||!_view.IsValid())return;if(!_registered&&Time.time>=_nextRegister){_nextRegister=Time.time+1f;_view.Register<int>(RpcName,RPC_SetState);_registered=true;}if(!_registered)return;ZDO z=_view.GetZDO();if(z==null)return;int state=z.GetInt(StateKey,0)!=0?1:0;if(_visualState!=state){if(_visualState>=0)PlayEffects(state==1?_openEffects:_closeEffects,z.m_uid);_visualState=state;}Quaternion target=Quaternion.Euler(0f,state==1?100f:0f,0f);transform.localRotation=Quaternion.RotateTowards(transform.localRotation,target,220f*Time.deltaTime);}
        /// <summary>
        /// Only the instance that owns the view writes, so the ZDO has a single writer; anywhere
        /// else the call does nothing. Any nonzero request is stored as 1.
        /// </summary>
        private void RPC_SetState(long sender,int state){if(_view==null||!_view.IsValid()||!_view.IsOwner())return;_view.GetZDO().Set(StateKey,state!=0?1:0);}
        /// <summary>
        /// A failure to create effects is logged at debug level and does not interrupt the
        /// rotation.
        /// </summary>
        private void PlayEffects(EffectList effects,ZDOID id){if(effects==null)return;try{effects.Create(transform.position,transform.rotation,transform,1f,-1,id);}catch(Exception ex){NamekeeperPlugin.Log.LogDebug("Workshop door sound unavailable: "+ex.Message);}}
        /// <summary>
        /// Reads the stored flag rather than _visualState, so prompts and toggles follow the
        /// networked value even while the door is still swinging.
        /// </summary>
        private bool IsOpen=>_view!=null&&_view.IsValid()&&_view.GetZDO()!=null&&_view.GetZDO().GetInt(StateKey,0)!=0;
        public string GetHoverName()=>L.T("Shop door","Дверь лавки");
        /// <summary>
        /// When the key lookup is empty or comes back as an unresolved "$" token, the prompt shows
        /// "E". The prompt is blank until the RPC is registered.
        /// </summary>
        public string GetHoverText(){if(!_registered||_view==null||!_view.IsValid())return "";string key=L.Vanilla("$KEY_Use");if(string.IsNullOrEmpty(key)||key.StartsWith("$",StringComparison.Ordinal))key="E";return "<color=#F1D7A0><b>"+GetHoverName()+"</b></color>\n["+"<color=#EFC36B><b>"+key+"</b></color>"+"] "+(IsOpen?L.T("Close","Закрыть"):L.T("Open","Открыть"));}
        public float GetHoverOffset()=>0f;
        /// <summary>
        /// Only the local player may use the door, without holding the key and within 3.5 m. It
        /// requests the opposite of the stored state and returns true at once, though the change
        /// lands when the owner handles the RPC.
        /// </summary>
        public bool Interact(Humanoid user,bool hold,bool alt){if(hold||user==null||user!=Player.m_localPlayer||!_registered||_view==null||!_view.IsValid())return false;if(Vector3.Distance(user.transform.position,transform.position)>3.5f)return false;int state=IsOpen?0:1;_view.InvokeRPC(RpcName,state);return true;}
        public bool UseItem(Humanoid user,ItemDrop.ItemData item)=>false;
    }
    internal readonly struct SnapAnchor
    {
        /// <summary>
        /// A named local offset; the key strings are built by WorkshopLayout.
        /// </summary>
        internal readonly string Key;internal readonly float X,Y,Z;
        internal SnapAnchor(string key,float x,float y,float z){Key=key;X=x;Y=y;Z=z;}
    }
    internal static class WorkshopLayout
    {
        internal const float RoofHeight=2.9f;
        internal const int RoofWood=4;
        /// <summary>
        /// Maps a sign to a word: -1 gives "negative", 0 gives "center" and 1 gives "positive".
        /// </summary>
        private static string Direction(int value){return value<0?"negative":(value==0?"center":"positive");}
        /// <summary>
        /// Yields 19 anchors in a fixed order: two centre points, eight base points, four lowered
        /// foundation corners, then five roof mounts.
        /// </summary>
        internal static IEnumerable<SnapAnchor> BodyAnchors()
        {
            yield return new SnapAnchor("foundation_center",0f,-0.58f,0f);
            yield return new SnapAnchor("center",0f,0f,0f);
            // Walks a 3×3 grid on a 2.5 by 2 spacing and skips the middle. For example, x=-1, z=1
            // gives "base_negative_positive" at (-2.5, 0, 2).
            foreach(int x in new[]{-1,0,1})for(int z=-1;z<=1;z++)if(x!=0||z!=0)yield return new SnapAnchor("base_"+Direction(x)+"_"+Direction(z),x*2.5f,0f,z*2f);
            foreach(int x in new[]{-1,1})foreach(int z in new[]{-1,1})yield return new SnapAnchor("foundation_"+Direction(x)+"_"+Direction(z),x*2.05f,-0.58f,z*1.64f);
            // Each roof anchor keeps its X and Z but takes Y = RoofHeight. For example, the roof's
            // "corner_positive_negative" becomes "mount_corner_positive_negative" at (2.05, 2.9,
            // -1.64), directly above the matching foundation corner.
            foreach(SnapAnchor mounted in RoofAnchors())yield return new SnapAnchor("mount_"+mounted.Key,mounted.X,RoofHeight,mounted.Z);
        }
        /// <summary>
        /// Five anchors in the roof's own frame: the centre plus corners at the same X/Z as the
        /// foundation corners.
        /// </summary>
        internal static IEnumerable<SnapAnchor> RoofAnchors()
        {
            yield return new SnapAnchor("center",0f,0f,0f);
            foreach(int x in new[]{-1,1})foreach(int z in new[]{-1,1})yield return new SnapAnchor("corner_"+Direction(x)+"_"+Direction(z),x*2.05f,0f,z*1.64f);
        }
    }
    internal static class RoofMigration
    {
        /// <summary>
        /// State 0 means not yet handled, 1 means creating and 2 means done; only the owner acts on
        /// 0. If the prefab is not ready, the state stays 0 so a later call retries. If createRoof
        /// throws, the state stays 1 and later calls return at the first check.
        /// </summary>
        internal static void Initialize(int state,bool isOwner,bool prefabReady,bool recordedRoofExists,Action<int> setState,Action createRoof)
        {
            if(state!=0||!isOwner)return;
            if(recordedRoofExists)
            {
                // Preserve an old shop's recorded roof block; do not spawn a
                // replacement.
                setState(2);
                return;
            }
            if(!prefabReady)return;
            setState(1);createRoof();setState(2);
        }
        /// <summary>
        /// Returns true only for roofs that were not included with the shop.
        /// </summary>
        internal static bool CanRefund(bool includedWithShop) { return !includedWithShop; }
    }
    internal static class WorkshopLighting
    {
        /// <summary>
        /// Filled once by Prepare and shared by every lantern material and light.
        /// </summary>
        private static bool _ready;private static Light _native;private static float _range,_intensity;private static Color _color;
        /// <summary>
        /// Keyed by the source material. A failed conversion stores the source itself, so it is not
        /// attempted again.
        /// </summary>
        private static readonly Dictionary<Material,Material> WarmMaterials=new Dictionary<Material,Material>();
        /// <summary>
        /// Convert the lamp's emission texture to luminance in a copy of the
        /// material, so that the emission colour tints the lamp while the
        /// texture's brightness selects the flame's highlights.
        /// </summary>
        internal static Material WarmLanternMaterial(Material source)
        {
            // With no graphics device, as on a headless run, the source is returned unchanged and
            // nothing is cached.
            if(source==null||SystemInfo.graphicsDeviceType==UnityEngine.Rendering.GraphicsDeviceType.Null)return source;
            Material cached;if(WarmMaterials.TryGetValue(source,out cached))return cached;
            // Materials without an emission map are returned as they are and not cached, so this
            // check repeats on each call.
            if(!source.HasProperty("_EmissionMap")||source.GetTexture("_EmissionMap")==null)return source;
            Prepare();
            // The emission map is resampled to 256×256 whatever its original size.
            const int size=256;
            RenderTexture temporary=null,previous=RenderTexture.active;Texture2D warm=null;
            try{
                temporary=RenderTexture.GetTemporary(size,size,0,RenderTextureFormat.ARGB32);
                // Blitting into a render texture and reading it back gives a CPU-readable copy
                // even when the source texture is not readable. The previous active target is
                // restored in finally.
                Graphics.Blit(source.GetTexture("_EmissionMap"),temporary);RenderTexture.active=temporary;
                warm=new Texture2D(size,size,UnityEngine.TextureFormat.RGBA32,true);warm.ReadPixels(new Rect(0,0,size,size),0,0);
                var pixels=warm.GetPixels32();
                // Each pixel becomes grey at its brightest channel, keeping alpha. For example,
                // (200,120,40) becomes (200,200,200), so brightness survives while the hue comes
                // from _EmissionColor.
                for(int i=0;i<pixels.Length;i++){byte v=Math.Max(pixels[i].r,Math.Max(pixels[i].g,pixels[i].b));pixels[i]=new Color32(v,v,v,pixels[i].a);}
                // Builds mipmaps and marks the texture no longer readable, releasing its CPU-side
                // copy.
                warm.SetPixels32(pixels);warm.Apply(true,true);
                Material warmMaterial=new Material(source){name="NamekeeperWarmNativeLantern"};
                warmMaterial.SetTexture("_EmissionMap",warm);
                // With the fallback colour (1, 0.70, 0.38), the emission RGB becomes (2, 1.4,
                // 0.76).
                warmMaterial.SetColor("_EmissionColor",_color*2f);
                WarmMaterials[source]=warmMaterial;return warmMaterial;
            }catch(Exception ex){if(warm!=null)UnityEngine.Object.Destroy(warm);WarmMaterials[source]=source;NamekeeperPlugin.Log.LogWarning("Native lantern tint unavailable: "+ex.Message);return source;}
            finally{RenderTexture.active=previous;if(temporary!=null)RenderTexture.ReleaseTemporary(temporary);}
        }
        private static void Prepare()
        {
            // The flag is set before the lookup, so a failed prefab lookup is not repeated.
            if(_ready)return;_ready=true;
            // Takes the most intense point light among the prefab's children, inactive ones
            // included.
            try{var native=PrefabManager.Instance.GetPrefab("Lantern_DN");if(native!=null)foreach(Light l in native.GetComponentsInChildren<Light>(true))if(l.type==LightType.Point&&(_native==null||l.intensity>_native.intensity))_native=l;}catch(Exception ex){NamekeeperPlugin.Log.LogWarning("Lantern_DN lighting reference unavailable: "+ex.Message);}
            // A missing native light passes 0 to LightingRules. Its colour is used only if some
            // component exceeds 0.1; otherwise a warm orange fallback is used.
            _range=LightingRules.Range(_native!=null?_native.range:0f);_intensity=LightingRules.Intensity(_native!=null?_native.intensity:0f);_color=_native!=null&&_native.color.maxColorComponent>.1f?_native.color:new Color(1f,.70f,.38f);
            NamekeeperPlugin.Log.LogInfo("Workshop lantern lighting: "+(_native!=null?"Lantern_DN reference":"fallback point light")+"; range="+_range+"; intensity="+_intensity);
        }
        internal static Material GlowMaterial(Shader fallback)
        {
            Prepare();
            // Emission is enabled only when neither named shader is found and the caller's
            // fallback is used, at 1.7 times the colour.
            Shader shader=Shader.Find("Unlit/Color")??Shader.Find("Sprites/Default")??fallback;
            Material material=new Material(shader){name="NamekeeperOmnidirectionalLanternGlass",color=_color};
            material.enableInstancing=true;
            if(shader==fallback){material.EnableKeyword("_EMISSION");material.SetColor("_EmissionColor",_color*1.7f);}return material;
        }
        internal static void Configure(Light light)
        {
            Prepare();light.type=LightType.Point;light.color=_color;light.range=_range;light.intensity=_intensity;
            // Per-vertex lighting, affecting every layer except UI and ghost.
            light.renderMode=LightRenderMode.ForceVertex;light.cullingMask=~LayerMask.GetMask("UI","ghost");
            // Copies the native shadow mode when a reference light exists; otherwise there are no
            // shadows.
            light.shadows=_native!=null?_native.shadows:LightShadows.None;light.shadowResolution=UnityEngine.Rendering.LightShadowResolution.Low;light.enabled=true;
        }
    }
    internal static class WorkshopMesh
    {
        private static Mesh _box;
        /// <summary>
        /// Built on first access and reused by every caller.
        /// </summary>
        internal static Mesh Box{get{return _box!=null?_box:(_box=CreateBox());}}
        private struct MeshBuilder{public List<Vector3> vertices;public List<Vector2> uv;public List<int> triangles;}
        /// <summary>
        /// A unit cube with bevelled edges: six faces inset to 0.46, twelve edge strips and eight
        /// corner triangles. That makes 96 unshared vertices and 44 triangles, and because no
        /// vertices are shared, RecalculateNormals gives flat facets.
        /// </summary>
        private static Mesh CreateBox()
        {
            var m=new MeshBuilder{vertices=new List<Vector3>(),uv=new List<Vector2>(),triangles=new List<int>()};
            Vector3[] basis={Vector3.right,Vector3.up,Vector3.forward};
            // For each axis, a face at ±0.5 along it, spanned by the other two axes out to ±0.46.
            for(int a=0;a<3;a++)foreach(float size in new[]{-1f,1f}){Vector3 c=basis[a]*(.5f*size),u=basis[(a+1)%3]*.46f,v=basis[(a+2)%3]*.46f;AddFace(new[]{c-u-v,c+u-v,c+u+v,c-u+v},ref m);}
            // For each axis pair and sign combination, a strip joins the edge of one face to the
            // edge of its neighbour, giving 12 strips in all.
            for(int i=0;i<3;i++)for(int j=i+1;j<3;j++)foreach(float si in new[]{-1f,1f})foreach(float sj in new[]{-1f,1f}){Vector3 ai=basis[i]*si,aj=basis[j]*sj,ak=basis[3-i-j]*.46f;AddFace(new[]{ai*.5f+aj*.46f-ak,ai*.5f+aj*.46f+ak,ai*.46f+aj*.5f+ak,ai*.46f+aj*.5f-ak},ref m);}
            // One triangle per corner closes the gap between three faces.
            foreach(float si in new[]{-1f,1f})foreach(float sj in new[]{-1f,1f})foreach(float sk in new[]{-1f,1f})AddFace(new[]{new Vector3(.5f*si,.46f*sj,.46f*sk),new Vector3(.46f*si,.5f*sj,.46f*sk),new Vector3(.46f*si,.46f*sj,.5f*sk)},ref m);
            var result=new Mesh{name="NamekeeperBeveledTimber"};result.SetVertices(m.vertices);result.SetUVs(0,m.uv);result.SetTriangles(m.triangles,0);result.RecalculateNormals();result.RecalculateBounds();return result;
        }
        private static void AddFace(Vector3[] points,ref MeshBuilder m)
        {
            Vector3 center=Vector3.zero;foreach(Vector3 p in points)center+=p;
            // The centre is a sum, not an average, but only its sign against the face normal
            // matters. Reversing the points makes every face wind the same way relative to the box
            // centre.
            if(Vector3.Dot(Vector3.Cross(points[1]-points[0],points[2]-points[0]),center)<0f)Array.Reverse(points);
            // UVs are a cheap projection of each position, enough for a tiling wood texture.
            int start=m.vertices.Count;foreach(Vector3 p in points){m.vertices.Add(p);m.uv.Add(new Vector2(p.x+p.z,p.y+p.z));}
            // A fan: a quad gives (0,1,2) and (0,2,3), and a triangle gives a single entry.
            for(int i=1;i<points.Length-1;i++){m.triangles.Add(start);m.triangles.Add(start+i);m.triangles.Add(start+i+1);}
        }
    }
    internal sealed class WorkshopSign:MonoBehaviour
    {
        private static Mesh _quad;private static Material _english,_russian;
        /// <summary>
        /// _wasRussian is null until the first successful refresh. Once _failed is set, every later
        /// attempt stops.
        /// </summary>
        private MeshRenderer _renderer;private bool? _wasRussian;float _next;bool _failed;
        internal void Initialize()
        {
            if(_failed||SystemInfo.graphicsDeviceType==UnityEngine.Rendering.GraphicsDeviceType.Null)return;
            // On any failure the renderer is hidden for good, and the wooden board underneath
            // stays visible.
            try{Refresh();
            }catch(Exception ex){_failed=true;var old=GetComponent<MeshRenderer>();if(old!=null)old.enabled=false;NamekeeperPlugin.Log.LogWarning("Workshop sign unavailable (wooden board retained): "+ex.Message);}
        }
        /// <summary>
        /// Polls every two seconds so that a language change in the settings updates the sign.
        /// </summary>
        private void Update(){if(Time.time<_next)return;_next=Time.time+2f;Initialize();}
        private void Refresh()
        {
            // Falls back to "English" when no localization instance exists.
            bool russian=DialogueLines.UseRussian(Localization.instance!=null?Localization.instance.GetSelectedLanguage():"English");
            // Nothing is rebuilt unless the language has changed since the last refresh.
            if(_renderer!=null&&_wasRussian==russian)return;
            // The materials are static, so every sign shares at most one material per language.
            Material material=russian?(_russian!=null?_russian:(_russian=InkMaterial("ru"))):(_english!=null?_english:(_english=InkMaterial("en")));
            if(_renderer==null)
            {
                var filter=GetComponent<MeshFilter>()??gameObject.AddComponent<MeshFilter>();filter.sharedMesh=Quad();
                _renderer=GetComponent<MeshRenderer>()??gameObject.AddComponent<MeshRenderer>();
                // The renderer stays hidden until a material is assigned. The scale makes the unit
                // quad 1.6 by 0.4.
                _renderer.enabled=false;_renderer.shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.Off;_renderer.receiveShadows=true;
                transform.localScale=new Vector3(1.6f,.4f,1f);
            }
            _renderer.sharedMaterial=material;_renderer.enabled=true;_wasRussian=russian;
        }
        private static Material InkMaterial(string language)
        {
            Material nativeMaterial=NativeWorkshopAssets.SignMaterial();
            // Throwing sends an unsupported shader to the failure path in Initialize.
            if(!nativeMaterial.shader.isSupported)throw new InvalidOperationException("Native sign shader is unsupported");
            byte[] bytes;
            var manifestName="Namekeeper.Assets.sign_"+language+".png";
            using(var stream=typeof(WorkshopSign).Assembly.GetManifestResourceStream(manifestName)){if(stream==null)throw new InvalidOperationException("Embedded sign texture is missing");using(var memory=new MemoryStream()){stream.CopyTo(memory);bytes=memory.ToArray();}}
            // The 2×2 size is a placeholder; LoadImage resizes the texture to the PNG's own size.
            var ink=new Texture2D(2,2,UnityEngine.TextureFormat.RGBA32,false);if(!ImageConversion.LoadImage(ink,bytes,false))throw new InvalidOperationException("Invalid sign texture");
            // The ink texture is destroyed once painted, and the result keeps the ink's
            // dimensions.
            var painted=PaintedWood(nativeMaterial.mainTexture,ink);UnityEngine.Object.Destroy(ink);painted.name="NamekeeperPaintedWood_"+language;painted.wrapMode=TextureWrapMode.Clamp;painted.filterMode=FilterMode.Bilinear;painted.anisoLevel=4;
            var material=new Material(nativeMaterial){name="NamekeeperNativeSign_"+language,mainTexture=painted,mainTextureScale=Vector2.one,mainTextureOffset=Vector2.zero,color=Color.white,enableInstancing=true};
            // Removes gloss, metal and emission so the sign renders as matte wood.
            material.SetFloat("_Glossiness",0f);material.SetFloat("_Metallic",0f);material.SetColor("_EmissionColor",Color.black);if(material.HasProperty("_Emissive"))material.SetColor("_Emissive",Color.black);
            material.SetInt("_ZWrite",1);material.SetInt("_Cull",(int)UnityEngine.Rendering.CullMode.Back);material.DisableKeyword("_EMISSION");
            NamekeeperPlugin.Log.LogInfo("Workshop sign prepared from native material: "+nativeMaterial.shader.name+" / "+language);return material;
        }
        private static Texture2D PaintedWood(Texture wood,Texture2D ink)
        {
            var target=RenderTexture.GetTemporary(ink.width,ink.height,0,RenderTextureFormat.ARGB32);var previous=RenderTexture.active;var result=new Texture2D(ink.width,ink.height,TextureFormat.RGBA32,true){wrapMode=TextureWrapMode.Clamp,filterMode=FilterMode.Bilinear,anisoLevel=4};
            // The wood is stretched to the ink's size, moved 38% toward tan, then overlaid with
            // ink by its alpha, and the result is forced opaque. For example, a wood red of 0.2
            // becomes 0.2 + 0.38 × 0.56 ≈ 0.41 where the ink alpha is 0.
            try{Graphics.Blit(wood,target);RenderTexture.active=target;result.ReadPixels(new Rect(0,0,ink.width,ink.height),0,0);var pixels=result.GetPixels32();var ink32=ink.GetPixels32();for(int i=0;i<pixels.Length;i++){var painted=Color.Lerp(Color.Lerp(pixels[i],new Color(.76f,.62f,.43f),.38f),ink32[i],ink32[i].a/255f);painted.a=1f;pixels[i]=painted;}result.SetPixels32(pixels);result.Apply(true,true);return result;}catch{UnityEngine.Object.Destroy(result);throw;}finally{RenderTexture.active=previous;RenderTexture.ReleaseTemporary(target);}
        }
        private static Mesh Quad()
        {
            // A unit quad in the XY plane with full 0–1 UVs, built once and shared.
            if(_quad!=null)return _quad;var quad=new Mesh{name="NamekeeperSignInk"};quad.vertices=new[]{new Vector3(-.5f,-.5f,0),new Vector3(-.5f,.5f,0),new Vector3(.5f,.5f,0),new Vector3(.5f,-.5f,0)};quad.uv=new[]{new Vector2(0,0),new Vector2(0,1),new Vector2(1,1),new Vector2(1,0)};quad.triangles=new[]{0,1,2,0,2,3};quad.RecalculateNormals();quad.RecalculateBounds();
            return _quad=quad;
        }
    }
}
