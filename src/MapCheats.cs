/*
 * Empty component with no members beyond its base class.
 */
using UnityEngine;

public class MapCheats : MonoBehaviourEx
{
}
