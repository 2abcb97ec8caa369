// Stand-in for Valheim's SoftReference<T> (SoftReferenceableAssets): a reference to an asset that the
// game loads on demand. The stand-in keeps every asset in memory, so Load has nothing to fetch and
// Asset is the referenced object (null for an empty reference).
namespace SoftReferenceableAssets
{
    public struct SoftReference<T> where T : UnityEngine.Object
    {
        private readonly T m_asset;

        public SoftReference(T asset)
        {
            m_asset = asset;
        }

        public T Asset => m_asset;

        public void Load()
        {
        }

        public override string ToString() => m_asset != null ? m_asset.name : "(empty)";
    }
}
