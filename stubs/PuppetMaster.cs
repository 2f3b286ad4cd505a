// Stand-in for PuppetMaster (RootMotion.Dynamics): the ragdoll's settings that the scripts set, and nothing more.
using UnityEngine;

namespace RootMotion.Dynamics
{
    public class Muscle
    {
        public Rigidbody rigidbody;
    }

    public class PuppetMaster : MonoBehaviour
    {
        public enum Mode { Active, Disabled }
        public enum State { Alive }

        public float pinWeight = 1;
        public float mappingWeight = 1;
        public Transform targetRoot;
        public Muscle[] muscles = new Muscle[0];
        public Mode mode;
        public State state;
    }
}
