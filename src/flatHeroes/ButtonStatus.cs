/*
 * Lists the button input states Down, Pressed and Up, valued 0 to 2.
 */
using UnityEngine;

namespace flatHeroes
{
public enum ButtonStatus
{
    Down,
    Pressed,
    Up
}
}
