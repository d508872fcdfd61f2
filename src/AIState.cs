namespace SkyRogue
{
    // One state of an AI state machine. stateMachine must be set before OnUpdate runs.
    public abstract class AIState
    {
        public AIStateMachine stateMachine;

        public virtual void OnUpdate(float deltaTime)
        {
        }
    }
}
