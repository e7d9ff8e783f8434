// Stand-in for the third-party overhead-name mod: a name tag above a scout.
using UnityEngine;

namespace OverheadNames
{
    public class NameTag : MonoBehaviour
    {
        public int actor;
        public string text;

        public void SetName(string name) => text = name;
    }
}
