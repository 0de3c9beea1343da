/*
 * Animates two rounded-corner quads, an outer and an inner one, toward target sizes and corner
 * radii in parallel. The constructor builds four child interpolations: the two size tweens run for
 * the full time, and the two roundness tweens are added with a delay of delayIn. OnStart can
 * replace the zero start values with the contours' current ones. Step advances the children and
 * then copies their values onto both contours, and OnFinish copies them once more.
 */
using UnityEngine;
using lemon.flat;
using lemon;

public class RoundedQuadrilateralExpand : ActionParallelList
{
	/// <summary>
	/// When true (the constructor's default), OnStart takes the start values from the contours'
	/// current width, height and top-left radius; when false every tween starts from zero.
	/// </summary>
	public bool				    useCurrentValueAsStart;

    private QuadRoundedCornersContour m_targetOut;
    private QuadRoundedCornersContour m_targetIn;
    private Vector2Interpolation m_sizeInterpolationOut;
    private Vector2Interpolation m_sizeInterpolationIn;
    private FloatInterpolation m_roundnessInterpolationOut;
    private FloatInterpolation m_roundnessInterpolationIn;

    public RoundedQuadrilateralExpand(QuadRoundedCornersContour targetOut, QuadRoundedCornersContour targetIn, Vector2 sizeEndOut, Vector2 sizeEndIn, float roundnessEndOut, float roundnessEndIn, float time, float delayIn, Ease styleSize, Ease styleRoundness)
    {
		useCurrentValueAsStart	= true;

		m_targetOut				= targetOut;
        m_targetIn = targetIn;
		m_sizeInterpolationOut	= new Vector2Interpolation(Vector2.zero,sizeEndOut,time, styleSize);
        m_sizeInterpolationIn = new Vector2Interpolation(Vector2.zero, sizeEndIn, time, styleSize);
        // Roundness lasts time - delayIn because it is added with a delay of delayIn below, so
        // delay plus duration equals time; e.g. time 1 and delayIn 0.25 give a 0.75 duration.
        m_roundnessInterpolationOut	= new FloatInterpolation(0.0f,roundnessEndOut,time-delayIn,styleRoundness);
        m_roundnessInterpolationIn = new FloatInterpolation(0.0f, roundnessEndIn, time - delayIn, styleRoundness);

        Add(m_sizeInterpolationOut);
        Add(m_sizeInterpolationIn);
        AddWithDelay(m_roundnessInterpolationOut,delayIn);
        AddWithDelay(m_roundnessInterpolationIn,delayIn);
	}

	protected override void OnStart ()
	{
		// Start values are read when the action starts, not at construction, so the tween picks up
		// whatever size and radius the contours have at that moment.
		if(useCurrentValueAsStart)
		{
			m_sizeInterpolationOut.start		= new Vector2(m_targetOut.width,m_targetOut.height);
            m_sizeInterpolationIn.start         = new Vector2(m_targetIn.width, m_targetIn.height);
            // Only the top-left radius is sampled as the starting roundness, yet every corner is
            // written through cornerRadius in Step and OnFinish.
            m_roundnessInterpolationOut.start	= m_targetOut.cornerTopLeftRadius;
            m_roundnessInterpolationIn.start	= m_targetIn.cornerTopLeftRadius;
        }
		
		base.OnStart();
	}

	protected override void OnFinish ()
	{
		// After the children finish, the interpolations' values are copied to both contours one
		// last time.
		base.OnFinish ();
		
		m_targetOut.width			= m_sizeInterpolationOut.val.x;
		m_targetOut.height			= m_sizeInterpolationOut.val.y;
        m_targetIn.width            = m_sizeInterpolationIn.val.x;
        m_targetIn.height           = m_sizeInterpolationIn.val.y;
        m_targetOut.cornerRadius	= m_roundnessInterpolationOut.val;
        m_targetIn.cornerRadius = m_roundnessInterpolationIn.val;
    }

	protected override ActionStatus Step ()
	{
		// The children are advanced first, so the values copied below are the ones for this step.
		ActionStatus status = base.Step ();
		
 		m_targetOut.width			= m_sizeInterpolationOut.val.x;
		m_targetOut.height			= m_sizeInterpolationOut.val.y;
        m_targetIn.width = m_sizeInterpolationIn.val.x;
        m_targetIn.height = m_sizeInterpolationIn.val.y;
        m_targetOut.cornerRadius = m_roundnessInterpolationOut.val;
        m_targetIn.cornerRadius = m_roundnessInterpolationIn.val;

        return status;
	}
}
