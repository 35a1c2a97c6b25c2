// Stand-in for the Unity engine, which can't be had here: only the base class of BepInEx's plug-in base.
namespace UnityEngine
{
    public class MonoBehaviour
    {
    }
}
