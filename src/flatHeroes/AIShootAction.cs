/*
 * AI action that fires once per Step toward a stored target, optionally leading it by a set speed
 * and adding jitter, and reports whether the shot was taken.
 */
using UnityEngine;

namespace flatHeroes {

internal class AIShootAction :  AIAction
{
    private Vector3 m_targetPos;
    private Vector3 m_speed;
    private bool m_addRandom;

    public AIShootAction(PlayerAIInterface aiInterface, Vector3 targetPos) : base(aiInterface)
    {
        name = "AIShootAction";
        m_targetPos = targetPos;
        m_addRandom = false;
        m_speed = Vector3.zero;
    }

    public void SetAddSomeRandom(bool shouldAddRandom)
    {
        m_addRandom = shouldAddRandom;
    }

    public void SetSpeed(Vector3 speed){
        m_speed = speed;
    }

    protected override lemon.ActionStatus Step()
    {
        // The lead factor is drawn again every Step, between 0.1 and 3 times m_speed times
        // m_acccumTime, so the aim varies from call to call.
        Vector3 targetPos = m_targetPos + m_speed * UnityEngine.Random.Range(0.1f, 3f) * m_acccumTime;
        
        if (m_addRandom)
        {
            targetPos += new Vector3(UnityEngine.Random.Range(-0.3f, 0.3f),UnityEngine.Random.Range(-0.3f, 0.3f), 0);
        }

        Vector3 dir = targetPos - m_aiInterface.transform.position;
        bool canShoot = m_aiInterface.ShootThisFrame(new Vector2(dir.x, dir.y));

        if (canShoot)
        {
            return lemon.ActionStatus.Started;
        }
        else
        {
            return lemon.ActionStatus.Stopped;
        }
    }
}
}
