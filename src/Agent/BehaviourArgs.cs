using System;


namespace AgentService.Agent
{

    /// <summary>
    /// Klasa koja sadrzi informacije o obezbedjivacu
    /// </summary>
    public class BehaviourArgs
    {
        /// <summary>
        /// All values are set only by the constructors and have no setters, so an instance is fixed
        /// once built.
        /// </summary>
        private Type type;
        /// <summary>
        /// Tip obezbedjivaca
        /// </summary>
        public Type Type
        {
            get { return type; }
        }

        private string name;
        /// <summary>
        /// Ime obezbedjivaca
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Behaviour here resolves to the AgentService.Agent.Behaviour namespace, not to the class.
        /// </summary>
        private Behaviour.BehaviourState state;
        /// <summary>
        /// state obezbedjivaca
        /// </summary>
        public Behaviour.BehaviourState State
        {
            get { return state; }
        }

        private bool bLast;

        /// <summary>
        /// Da li je stiglo poslednje izvrsavanje 
        /// </summary>
        public bool IsLast
        {
            get { return bLast; }
        }

        /// <summary>
        /// Konstruktor klase BehaviourArgs
        /// </summary>
        /// <param name="type">Tip unutrasnjeg obezbedjivaca</param>
        /// <param name="name">Zeljeno ime unutrasnjeg obezbedjivaca</param>
        /// <param name="state">Pocetno stanje unutrasnjeg obezbedjivaca</param>
        /// <param name="bLast">Informacija da li je poslednje izvrsavanje</param>
        public BehaviourArgs(Type type, string name, Behaviour.BehaviourState state, bool bLast)
        {
            // Values are stored as given, without null checks.
            this.type = type;
            this.name = name;
            this.state = state;
            this.bLast = bLast;
        }

        /// <summary>
        /// Konstruktor klase BehaviourArgs
        /// </summary>
        /// <param name="type">Tip unutrasnjeg obezbedjivaca</param>
        /// <param name="name">Zeljeno ime unutrasnjeg obezbedjivaca</param>
        /// <param name="state">Pocetno stanje unutrasnjeg obezbedjivaca</param>
        public BehaviourArgs(Type type, string name, Behaviour.BehaviourState state)
        {
            this.type = type;
            this.name = name;
            this.state = state;
            // Without the flag, the run is taken as not the last.
            this.bLast = false;
        }
    }
}
