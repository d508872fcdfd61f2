namespace SkyRogue
{
    // What an AIState steers: the AI brain and the aircraft parts it flies.
    public class AIStateMachine
    {
        public AIFlyer ai;
        public Airfoil airfoil;
        public Fighter fighter;
    }
}
