using UnityEngine;
using lemon;

// This class must be attached to an object with a trigger
public class SlowMoGoalArea : MonoBehaviour {
    ActionList m_slowMoAction;
    MultiplyTimeAction m_multiplyTimeAction;

    // Use this for initialization
    void Start () {
        // Runs in order: slow time, wait 0.05, then restore the time multiplier.
        m_multiplyTimeAction = new MultiplyTimeAction(this, 0.1f);

        m_slowMoAction = new ActionList();
        m_slowMoAction.Add(m_multiplyTimeAction);
        m_slowMoAction.Add(new WaitAction(0.05f));
        m_slowMoAction.Add(new FinishTimeMultiplierAction(this));
    }

    void OnTriggerEnter(Collider other) {
        // Checking isActive stops the slow motion from starting again while it is still running.
        if (other.CompareTag("VolleyBall") && !m_slowMoAction.isActive) {

            Vector3 toGoal = this.transform.position - other.transform.position;
            float goalVsBallDotProduct = Vector3.Dot(toGoal.normalized, other.GetComponent<Rigidbody>().velocity.normalized);

            // Reacts only when the ball heads toward the goal, within about 37 degrees.
            if (goalVsBallDotProduct > 0.8f) {
                float mul = 1.3f - Mathf.Min(0, goalVsBallDotProduct); // Prevent backward velocity
                mul *= 3 / (other.GetComponent<Rigidbody>().velocity.sqrMagnitude + 0.001f); // Slow more the lower the speed. (Prevent div by 0)

                // Only fast balls pass: mul is 3.9/speed². With a speed of 4, mul is about 0.244,
                // giving a multiplier of about 0.059, never below 0.01.
                if (mul <= 1) {
                    m_multiplyTimeAction.multiplier = Mathf.Max(mul*mul, 0.01f);
                    m_slowMoAction.Execute();
                }
            }
        }
    }
}
