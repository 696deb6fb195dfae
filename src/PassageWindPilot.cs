using UnityEngine;

namespace PassageWind
{
    // Follows a ship toward one world point at a fixed gear speed, in a straight
    // line.
    public class PassageWindPilot : MonoBehaviour
    {
        public string DestinationName;  // for messages

        public Vector3 Target;

        private Ship m_ship;
        private Rigidbody m_body;
        /// <summary>
        /// m_wasKinematic holds the prior flag and m_kinematicApplied says whether it was
        /// overridden; OnDestroy restores it only when Setup got that far.
        /// </summary>
        private bool m_wasKinematic;   // so OnDestroy can hand the ship back intact
        private bool m_kinematicApplied;
        private float m_waterY;

        public bool Setup(Ship ship, Vector3 target, string destinationName)
        {
            m_ship = ship;
            m_body = ship != null ? ship.GetComponent<Rigidbody>() : null;
            Target = target;
            DestinationName = destinationName;

            if (m_body == null)
            {
                PassageWindPlugin.Debug("trip aborted: no rigidbody.");
                // Setup removes the component itself on failure, so the caller must not keep or
                // use the returned pilot when this is false.
                Destroy(this);
                return false;
            }

            // Stop the body and make it kinematic; the trip moves the transform
            // directly instead of applying forces.
            m_wasKinematic = m_body.isKinematic;
            // The height is captured before freezing, and every step reuses it, so the hull keeps
            // a fixed water height instead of following waves.
            m_waterY = transform.position.y;
            // Velocities are cleared before the body turns kinematic, so no leftover motion
            // carries over when OnDestroy restores the old flag.
            m_body.linearVelocity = Vector3.zero;
            m_body.angularVelocity = Vector3.zero;
            m_body.isKinematic = true;
            m_kinematicApplied = true;
            return true;
        }

        private void OnDestroy()
        {
            if (m_kinematicApplied && m_body != null)
            {
                m_body.isKinematic = m_wasKinematic;
                m_kinematicApplied = false;
            }
            // Clears the plugin's ActivePilot on every exit path: arrival, lost ship, or a stop
            // from the key.
            PassageWindPlugin.OnPilotDestroyed(this);
        }

        private void FixedUpdate()
        {
            if (m_ship == null || m_body == null)
            {
                Destroy(this);
                return;
            }

            // No one aboard, no movement.
            if (!m_ship.HasPlayerOnboard())
                return;

            Vector3 position = transform.position;
            Vector3 toTarget = Target - position;
            // Distance and heading are measured on the horizontal plane only, so the dock's
            // recorded height never blocks arrival.
            toTarget.y = 0f;

            if (toTarget.magnitude < PassageWindPlugin.ArriveRadius.Value)
            {
                PassageWindPlugin.Message("Passage Wind: arrived at " + DestinationName + ".");
                Destroy(this);
                return;
            }

            FaceTarget(toTarget);

            // One fixed step covers speed times the timestep; at 5 m/s and a 0.02 s step, that is
            // 0.1 m. Turning does not slow the ship, so it can circle a dock closer than its
            // turning arc allows.
            Vector3 next = position + toTarget.normalized * (PassageWindPlugin.CurrentGearSpeed()
                                                             * Time.fixedDeltaTime);
            next.y = m_waterY; // keep the starting height
            transform.position = next;
        }

        // Turn toward the target at a capped rate, degrees per second.
        private void FaceTarget(Vector3 direction)
        {
            // Atan2(x, z) gives yaw measured from +Z toward +X, Unity's heading convention; a
            // target due +X gives 90 degrees.
            float goal = Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;
            Vector3 current = transform.eulerAngles;
            // DeltaAngle takes the shortest signed way round, so going from 350 to 10 degrees is
            // +20, not -340.
            float delta = Mathf.DeltaAngle(current.y, goal);
            // At the default 90 deg/s and a 0.02 s step, yaw changes at most 1.8 degrees per
            // physics tick.
            float step = PassageWindPlugin.TurnRate.Value * Time.fixedDeltaTime;
            float yaw = current.y + Mathf.Clamp(delta, -step, step);
            // Pitch and roll are kept as they are; only yaw is steered.
            transform.rotation = Quaternion.Euler(current.x, yaw, current.z);
        }
    }
}
