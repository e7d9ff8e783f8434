// Stand-in for Photon PUN: the networked view that names a scout's owner.
using UnityEngine;

namespace Photon.Pun
{
    public class PhotonView : MonoBehaviour
    {
        public int OwnerActorNr;
    }
}
