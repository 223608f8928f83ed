/*
 * Declares a component with no members beyond what its generic base, parameterized on this type,
 * provides.
 */
using UnityEngine;

public class ButtonsChecker : BetterMonoBehaviour<ButtonsChecker>
{
}
