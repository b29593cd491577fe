// Stand-in for Unity Standard Assets' MobileBloom image effect (not rebuilt here): a plain component, no picture effect.
using UnityEngine;

public class MobileBloom : MonoBehaviour
{
}
