/*
 * A pooled projectile that sweeps raycasts along its path instead of using physics contacts. Init
 * aims it and gives it speed 18. Each FixedUpdate tests the segment from the last position, first
 * against bullet deflectors and then against every layer except ignore, deflector and bullet
 * layers. A hit clears m_hasBeenInit; Update then parks the bullet at (1000, 1000, 0) and hands it
 * to the pool once its collision particles have died out. Deflect reverses the velocity and hands
 * ownership to the deflecting player.
 */
using lemon;
using UnityEngine;

namespace flatHeroes
{

    public class HarmlessBullet : MonoBehaviour {
        private GameObject m_owner;
        private float speed = 18.0f;
        private float speedToPlayerMultiplier = 0.3f;
        private bool m_hasBeenInit = false;


        private int m_bulletCollisionableLayer;
        private int m_bulletDeflectorLayer;

        private Vector3 m_lastPos;

        public ParticleEmitter collisionParticlesPrefab;
        private ParticleEmitter collisionParticles;

        int m_layerIgnoreBullets, m_layerDeflectBullets, m_layerBullets;

        void Start()
        {
            m_layerIgnoreBullets = LayerMask.NameToLayer("BulletIgnoreCollision");
            m_layerBullets = LayerMask.NameToLayer("Bullet");
            m_layerDeflectBullets = LayerMask.NameToLayer("DeflectBullets");
            m_bulletDeflectorLayer = 1 << m_layerDeflectBullets;
            // Collision mask is everything except the ignore, deflector and bullet layers;
            // deflectors are tested separately first.
            m_bulletCollisionableLayer = ~(1 << m_layerIgnoreBullets) & ~m_bulletDeflectorLayer & ~(1 << m_layerBullets);

            GetComponent<Renderer>().material.color = StyleManager.Get().GetSpecialColor();
            // The particle emitter is a sibling under the bullet's parent, so parking the bullet
            // doesn't drag its particles along.
            this.collisionParticles = Instantiate(this.collisionParticlesPrefab, this.transform.position, Quaternion.identity);
            this.collisionParticles.transform.parent = this.transform.parent;
        }
        
  
		public void Init(GameObject owner, Vector3 dir){
            this.m_owner = owner;

            this.transform.LookAt(this.transform.position + dir);
			GetComponent<Rigidbody>().velocity = transform.forward * speed;
			m_hasBeenInit = true;

            // Starting from the owner's position makes the first sweep cover the gap between
            // shooter and bullet.
            m_lastPos = owner.transform.position;
		}
		
		void Update(){
            // While the bullet is inactive it is held still far off-screen, and it is offered to
            // the pool each frame that its emitter has no live particles.
            if (!m_hasBeenInit)
            {
                if (this.collisionParticles.particleCount == 0)
                {
                    InstancePoolManager<HarmlessBullet>.Get().AddInstanceToPool(this);
                }
                GetComponent<Rigidbody>().velocity = Vector3.zero;
                transform.position = new Vector3(1000f, 1000f, 0f);
            }
        }

        void FixedUpdate()
        {
            Vector3 rayDir = transform.position - m_lastPos;
            float distance = rayDir.magnitude;

            CastRays(rayDir, distance);

            m_lastPos = transform.position;
        }

        void CastRays(Vector3 rayDir, float distance)
        {
            RaycastHit hit;
            // Rays reach twice the distance moved since the last step.
            if (Physics.Raycast(m_lastPos, rayDir, out hit, distance * 2, m_bulletDeflectorLayer))
            {
                // A deflector's collider has the PlayerStats on its parent. When Deflect refuses
                // (the bullet already belongs to that player), the normal collision test still
                // runs.
                PlayerStats player = hit.collider.transform.parent.gameObject.GetComponent(typeof(PlayerStats)) as PlayerStats;
                if (player != null && Deflect(hit.collider.transform.position, player))
                {
                    return;
                }
            }
            if (Physics.Raycast(m_lastPos, rayDir, out hit, distance * 2, m_bulletCollisionableLayer))
            {
                ProcessCollision(hit.collider, hit.point);
            }
        }


        private bool ProcessCollision( Collider col, Vector3 colPos )
        {
            if (!m_hasBeenInit)
            {
                return false;
            }

            if (col.CompareTag(PlayerStats.playerTag))
            {
                PlayerStats player = (col.gameObject.GetComponent(typeof(PlayerStats))) as PlayerStats;
                // An attacking player deflects the bullet; otherwise the player is pushed by 0.3
                // of the bullet velocity (5.4 at speed 18) and the bullet is spent.
                if (player.c_attackCircle.IsAttacking())
                {
                    Deflect(this.transform.position, player);
                    return true;
                }
                else
                {
                    col.GetComponent<Rigidbody>().velocity += GetComponent<Rigidbody>().velocity * this.speedToPlayerMultiplier;
                    m_hasBeenInit = false;
                }

            }
            else if (col.CompareTag("Enemy"))
            {
                // Only bullets owned by a player kill enemies; otherwise the bullet keeps flying.
                if (m_owner.GetComponent<PlayerStats>() != null)
                {
                    m_hasBeenInit = false;

                    SoundLibrary.Get().PlaySound(SoundLibrary.EffectList.BulletHitEnemy, colPos);

                    Enemy enemy = (col.GetComponent(typeof(Enemy))) as Enemy;
                    if (enemy != null)
                    {
                        enemy.Die(null, -1, Enemy.DieCause.Unknown);
                    }
                }
            }
            else
            {
                SoundLibrary.Get().PlaySound(SoundLibrary.EffectList.BulletHitScenario, colPos);
                ParticleEmitter partSys = EmitParticles(colPos);

                // Particles take the hit object's front colour, else its first renderer colour,
                // else white.
                Color c = Color.white;

                TwoSidedMeshControl twoFace = col.GetComponentInChildren(typeof(TwoSidedMeshControl)) as TwoSidedMeshControl;
                if (twoFace)
                {
                    c = twoFace.GetFrontColor();
                }
                else
                {
                    Renderer r = col.GetComponentInChildren(typeof(Renderer)) as Renderer;
                    if (r)
                    {
                        c = r.material.color;
                    }
                }

                partSys.GetComponent<ParticleRenderer>().material.color = c;

                m_hasBeenInit = false;
            }

            return true;
        }

        public bool Deflect(Vector3 deflectingFrom, PlayerStats newOwner)
        {
            // Returns false without effect when the deflecting player already owns the bullet.
            if (this.m_owner == newOwner.gameObject)
            {
                return false;
            }

            SoundLibrary.Get().PlaySound(SoundLibrary.EffectList.RepelBullet, this.transform.position);
            WaveExpansionEffect wave = InstancePoolManager<WaveExpansionEffect>.Get().GetInstance();
            wave.expandSize = 1f;
            wave.expandTime = 0.2f;
            wave.Expand(this.transform.position).Execute();

            this.m_owner = newOwner.gameObject;
            this.GetComponent<Rigidbody>().velocity = -this.GetComponent<Rigidbody>().velocity;

            CameraManager.Get().ShakeCamDir(0.05f, 1f, 0.2f, GetComponent<Rigidbody>().velocity);
            GamePadVibrateAction v = new GamePadVibrateAction(newOwner.GetControllerIndex() - 1, VibrateRotor.Weak, 1f, 0.6f, 0.1f, Ease.Linear);
            v.Execute();

            return true;
        }

        private ParticleEmitter EmitParticles(Vector3 pos)
        {
            this.collisionParticles.transform.position = pos;
            this.collisionParticles.transform.rotation = this.transform.rotation;
            this.collisionParticles.Emit();
            return this.collisionParticles;
        }
    }
}
