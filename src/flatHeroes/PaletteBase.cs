/*
 * Plain data holder whose only member is a public name.
 */
using UnityEngine;
using lemon;

namespace flatHeroes
{
    public class PaletteBase
    {
        public string name;
    }
}
