/*
 * Base for charts that accept a flat or jagged array of values.
 */
using UnityEngine;
using lemon;

public abstract class Chart : LemonObject
{
    abstract public void UpdateValues(float[] values);
    abstract public void UpdateValues(float[][] values);

    
}
