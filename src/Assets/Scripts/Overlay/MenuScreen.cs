/*
 * Component that stores two serialized screen-name strings, PreviousScreen and NextScreen.
 */
using UnityEngine;

public class MenuScreen : MonoBehaviour
{
	public string PreviousScreen;
	public string NextScreen;
}
