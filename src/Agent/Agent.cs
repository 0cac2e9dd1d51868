/*
 * Builds a runtime agent from an AgentTemplate, bound to a runtime that supplies messaging,
 * persistence, logging and page services, and drives its lifecycle: Initiate or ResumeFrom, then
 * Bind, then Activate, then Stop or removal of its last behaviour. Behaviours and knowledges are
 * held in collections guarded by locks on those collections, while a scheduler runs the
 * behaviours. An AgentPersistent object mirrors the agent's identity, state, type lists and
 * behaviour states so it can be saved and later fed back into ResumeFrom. Runtime services
 * subscribe to the agent's lifecycle and behaviour events through a private proxy that lets
 * subscriptions through only while Bind or Unbind is running.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AgentService.Generic;
using AgentService.Agent.Behaviour;
using AgentService.Agent.Runtime;
using AgentService.Agent.Knowledge;
using AgentService.Platform.AMS;
using AgentService.Platform.MTS;
using AgentService.Platform.Modules;
using System.IO;

#endregion

namespace AgentService.Agent
{
    public class Agent
        : IAgent
    {
        #region Event proxy
        /// <summary>
        /// Delegate created once in each constructor so that Unbind can remove the same instance
        /// that Bind added to the message service's OnIncomingConversation.
        /// </summary>
        private ConversationDelegate convHandler;
        /// <summary>
        /// Created lazily on the first Bind and reused by later Bind and Unbind calls; Unbind
        /// expects Bind to have run first, since it dereferences this field.
        /// </summary>
        private DefaultAgentEventProxy eventProxy;



        /// <summary>
        /// Hands runtime services a view of the agent that exposes only its lifecycle and behaviour
        /// events, and forwards each add or remove to the agent's own accessor. It has no
        /// OnPersistAgent or OnWakeUpBehaviour, so services bound through it cannot reach those two
        /// events.
        /// </summary>
        private class DefaultAgentEventProxy
            : IAgentEventProxy
        {
            #region Member variables
            private IAgent agent;

            /// <summary>
            /// Gate for every add and remove on the proxy; while false they are silently ignored.
            /// Bind and Unbind set it to true just around their calls to the services' BindEvents
            /// and UnbindEvents, so subscriptions made by a service at any other time have no
            /// effect.
            /// </summary>
            internal bool bForwardEvents;
            #endregion

            #region Events

            public event AgentDelegate OnActivateAgent
            {
                add
                {
                    if (bForwardEvents)
                        agent.OnActivateAgent += value;
                }
                remove
                {
                    if (bForwardEvents)
                        agent.OnActivateAgent -= value;
                }
            }

            public event AgentDelegate OnStopAgent
            {
                add
                {
                    if (bForwardEvents)
                        agent.OnStopAgent += value;
                }
                remove
                {
                    if (bForwardEvents)
                        agent.OnStopAgent -= value;
                }
            }

            public event AgentDelegate OnReleaseAgent
            {
                add
                {
                    if (bForwardEvents)
                        agent.OnReleaseAgent += value;
                }
                remove
                {
                    if (bForwardEvents)
                        agent.OnReleaseAgent -= value;
                }
            }

            public event AgentDelegate OnTerminateAgent
            {
                add
                {
                    if (bForwardEvents)
                        agent.OnTerminateAgent += value;
                }
                remove
                {
                    if (bForwardEvents)
                        agent.OnTerminateAgent -= value;
                }
            }

            public event BehaviourDelegate OnNewBehaviour
            {
                add
                {
                    if (bForwardEvents)
                        agent.OnNewBehaviour += value;
                }
                remove
                {
                    if (bForwardEvents)
                        agent.OnNewBehaviour -= value;
                }
            }

            public event BehaviourDelegate OnStartBehaviour
            {
                add
                {
                    if (bForwardEvents)
                        agent.OnStartBehaviour += value;
                }
                remove
                {
                    if (bForwardEvents)
                        agent.OnStartBehaviour -= value;
                }
            }

            public event BehaviourDelegate OnSuspendBehaviour
            {
                add
                {
                    if (bForwardEvents)
                        agent.OnSuspendBehaviour += value;
                }
                remove
                {
                    if (bForwardEvents)
                        agent.OnSuspendBehaviour -= value;
                }
            }

            public event BehaviourDelegate OnTerminateBehaviour
            {
                add
                {
                    if (bForwardEvents)
                        agent.OnTerminateBehaviour += value;
                }
                remove
                {
                    if (bForwardEvents)
                        agent.OnTerminateBehaviour -= value;
                }
            }
            #endregion

            #region Constructors
            /// <summary>
            /// The proxy starts with forwarding off, so no subscription reaches the agent until
            /// Bind opens the gate.
            /// </summary>
            internal DefaultAgentEventProxy(IAgent agent)
            {
                this.agent = agent;
                this.bForwardEvents = false;
            }
            #endregion
        }
        #endregion
   
        #region Member Events

        #region Agent Lifecycle Events
        private AgentDelegate activateAgent;

        /// <summary>
        /// Each accessor below takes a lock on the agent instance, so concurrent subscribers cannot
        /// lose each other's handlers; MTS also locks the same instance for its messaging calls, so
        /// both share one monitor.
        /// </summary>
        public event AgentDelegate OnActivateAgent 
        {
            add
            {
                lock (this)
                {
                    activateAgent += value;
                }
            }
            remove
            {
                lock (this)
                {
                    activateAgent -= value;
                }
            }
        }

        private AgentDelegate releaseAgent;
        /// <summary>
        /// Dispara la liberación del agente.
        /// </summary>
        public event AgentDelegate OnReleaseAgent
        {
            add
            {
                lock (this)
                {
                    releaseAgent += value;
                }
            }
            remove
            {
                lock (this)
                {
                    releaseAgent -= value;
                }
            }
        }

        private AgentDelegate stopAgent;
        /// <summary>
        /// Dispara la parada del agente.
        /// </summary>
        public event AgentDelegate OnStopAgent
        {
            add
            {
                lock (this)
                {
                    stopAgent += value;
                }
            }
            remove
            {
                lock (this)
                {
                    stopAgent -= value;
                }
            }
        }

        /// <summary>
        /// Dispara la Terminación del agente.
        /// </summary>
        private AgentDelegate terminateAgent;
        public event AgentDelegate OnTerminateAgent
        {
            add
            {
                lock (this)
                {
                    terminateAgent += value;
                }
            }
            remove
            {
                lock (this)
                {
                    terminateAgent -= value;
                }
            }
        }
        #endregion

        #region Persistence events
        /// <summary>
        /// Dispara la orden de persistir un agente.
        /// </summary>
        private PersistAgentDelegate persistAgent;
        /// <summary>
        /// Raised only by RemoveBehaviour, after a behaviour other than the last one is removed
        /// from a persistent agent, and carries the result of GetPersistent.
        /// </summary>
        public event PersistAgentDelegate OnPersistAgent
        {
            add
            {
                lock (this)
                {
                    persistAgent += value;
                }
            }
            remove
            {
                lock (this)
                {
                    persistAgent -= value;
                }
            }
        }
        #endregion

        #region Behaviour events
        private BehaviourDelegate newBehaviour;
        /// <summary>
        /// Raised by SubmitBehaviour after the behaviour is in both the collection and the
        /// scheduler, before it is optionally started.
        /// </summary>
        public event BehaviourDelegate OnNewBehaviour
        {
            add
            {
                lock (this)
                {
                    this.newBehaviour += value;
                }
            }
            remove
            {
                lock (this)
                {
                    this.newBehaviour -= value;
                }
            }
        }

        private BehaviourDelegate startBehaviour;
        public event BehaviourDelegate OnStartBehaviour
        {
            add
            {
                lock (this)
                {
                    this.startBehaviour += value;
                }
            }
            remove
            {
                lock (this)
                {
                    this.startBehaviour -= value;
                }
            }
        }

        private BehaviourDelegate terminateBehaviour;
        public event BehaviourDelegate OnTerminateBehaviour
        {
            add
            {
                lock (this)
                {
                    this.terminateBehaviour += value;
                }
            }
            remove
            {
                lock (this)
                {
                    this.terminateBehaviour -= value;
                }
            }
        }

        private BehaviourDelegate suspendBehaviour;
        public event BehaviourDelegate OnSuspendBehaviour
        {
            add
            {
                lock (this)
                {
                    this.suspendBehaviour += value;
                }
            }
            remove
            {
                lock (this)
                {
                    this.suspendBehaviour -= value;
                }
            }
        }

        private BehaviourDelegate wakeUpBehaviour;
        /// <summary>
        /// Raised by WakeUpBehaviour for one behaviour and by WakeUpAllBehaviours with a null name
        /// to mean all of them.
        /// </summary>
        public event BehaviourDelegate OnWakeUpBehaviour
        {
            add
            {
                lock (this)
                {
                    this.wakeUpBehaviour += value;
                }
            }
            remove
            {
                lock (this)
                {
                    this.wakeUpBehaviour -= value;
                }
            }
        }

        #endregion

        #endregion

        #region Member variables

        /// <summary>
        /// Identificador de agente.
        /// </summary>
        protected AID aid;
        /// <summary>
        /// Estado de persistencia del agente.
        /// </summary>
        private bool bPersist;
        /// <summary>
        /// Planificador del agente.
        /// </summary>
        private IBehaviourScheduler scheduler;
        /// <summary>
        /// Entorno de trabajo del agente.
        /// </summary>
        private IRuntimeEx runtime;
        /// <summary>
        /// Colección de conocimientos del agente.
        /// </summary>
        private KnowledgeCollection knowledges;
        /// <summary>
        /// Colección de comportamientos del agente.
        /// </summary>
        private BehaviourCollection behaviours;
        /// <summary>
        /// Both type lists are replaced in the constructors by the collections owned by persistent,
        /// and again in ResumeFrom, so they stay the same objects that get saved.
        /// </summary>
        private TypeDescriptorCollection knowledgeTypes;
        private TypeDescriptorCollection behaviourTypes;
        /// <summary>
        /// Plantilla global del agente.
        /// </summary>
        protected internal AgentTemplate template;
        /// <summary>
        /// Passed to the template's Resume and used by Initiate to register the types named by the
        /// template's attributes.
        /// </summary>
        AgentService.Agent.Runtime.DefaultTypeContext typeContext;
        /// <summary>
        /// Passed to template.Initiate and Resume so the template can create its knowledges and
        /// behaviours through this agent.
        /// </summary>
        AgentService.Agent.Runtime.DefaultFactoryContext factoryContext;
        /// <summary>
        /// Snapshot used for saving and restoring; the AID and State setters write through to it,
        /// whereas methods that assign the state field directly rely on GetPersistent to copy it in
        /// later.
        /// </summary>
        internal AgentPersistent persistent;
        private AgentProfile profile;
        /// <summary>
        /// Starts at AS_NULL; ResumeFrom copies it from the persisted data, CommitMove resets it to
        /// AS_NULL, and removing the last behaviour sets AS_TERMINATED.
        /// </summary>
        private AgentService.Platform.AMS.AgentState state = AgentState.AS_NULL;
        /// <summary>
        /// Holds only the file name part of the path given to Initiate, or null when Initiate
        /// received null.
        /// </summary>
        private String configFileName;
        #endregion

        #region  Properties

        /// <summary>
        /// identificador del agente.
        /// </summary>
        public AID AID
        {
            get
            {
                return aid;
            }
            set
            {
                // The setter also records the new identifier in persistent, so it needs persistent
                // to be non-null.
                aid = value;
                persistent.SetAID(value);
            }
        }

        /// <summary>
        /// Estado del agente.
        /// </summary>
        public AgentState State
        {
            get
            {
                return state;
            }
            set
            {
                // Unlike direct writes to the state field elsewhere in this class, going through
                // this setter updates persistent at once.
                state = value;
                persistent.SetState(value);
            }
        }

        /// <summary>
        /// Indica si el agente es persistente.
        /// </summary>
        public bool IsPersistent
        {
            get
            {
                return bPersist;
            }
        }

        /// <summary>
        /// Colección de Knowledges
        /// </summary>
        public KnowledgeCollection Knowledges
        {
            get { return knowledges; }
        }

        /// <summary>
        /// Colección de Behaviours
        /// </summary>
        public BehaviourCollection Behaviours
        {
            get { return behaviours; }
        }

        public TypeDescriptorCollection KnowledgeTypes
        {
            get
            {
                return knowledgeTypes;
            }
        }

        public TypeDescriptorCollection BehaviourTypes
        {
            get
            {
                return behaviourTypes;
            }
        }

        public AgentPersistent Persistent
        {
            get
            {
                return persistent;
            }
            // ResumeFrom replaces this object as well, so whatever is set here is overwritten by a
            // later resume.
            set
            {
                persistent = value;
            }
        }

        /// <summary>
        /// Solo es necesario si usamos directmente la clase base para crear agentes, sin heredar
        /// </summary>
        public AgentProfile Profile
        {
            get
            {

                // Built once on first read and cached, so types registered afterwards are not
                // reflected. The type lists are copied into arrays under their own locks, and the
                // template and aid must already be set; for example, two behaviour types and one
                // knowledge type give arrays of length two and one.
                if (profile == null)
                {
                    TypeDescriptor[] comps = new TypeDescriptor[behaviourTypes.Count];
                    TypeDescriptor[] knows = new TypeDescriptor[knowledgeTypes.Count];
                    TypeDescriptor templateDesc;
                    lock (behaviourTypes)
                    {
                        behaviourTypes.CopyTo(comps, 0);
                    }
                    lock (knowledgeTypes)
                    {
                        knowledgeTypes.CopyTo(knows, 0);
                    }
                    templateDesc = new TypeDescriptor(template.GetType());
                    profile = new AgentProfile(comps, knows, templateDesc,
                                               aid.GlobalName, aid.HapName);
                }
                return profile;
            }
        }

        public string ConfigFileName
        {
            get 
            {
                return configFileName;
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public Agent() 
        {
            // Default construction makes the agent persistent.
            knowledges = new KnowledgeCollection();
            behaviours = new BehaviourCollection();
            knowledgeTypes = new TypeDescriptorCollection();
            behaviourTypes = new TypeDescriptorCollection();

            factoryContext = new AgentService.Agent.Runtime.DefaultFactoryContext(this);
            typeContext = new AgentService.Agent.Runtime.DefaultTypeContext(this);

            scheduler = new BehaviourScheduler();
            persistent = new AgentPersistent();
            // The freshly created type collections are replaced by the ones owned by persistent,
            // so registered types are saved along with the agent.
            knowledgeTypes = persistent.KnowledgeTypeNames;
            behaviourTypes = persistent.BehaviourTypeNames;
            bPersist = true;
            convHandler = new ConversationDelegate(HandleConversation);
        }

        /// <summary>
        /// Same setup as the parameterless constructor, except that the caller decides whether
        /// GetPersistent and SetTemplate record anything.
        /// </summary>
        public Agent(bool bPersist) 
        {
            knowledges = new KnowledgeCollection();
            behaviours = new BehaviourCollection();
            knowledgeTypes = new TypeDescriptorCollection();
            behaviourTypes = new TypeDescriptorCollection();

            factoryContext = new AgentService.Agent.Runtime.DefaultFactoryContext(this);
            typeContext = new AgentService.Agent.Runtime.DefaultTypeContext(this);


            this.scheduler = new BehaviourScheduler();
            this.persistent = new AgentPersistent();
            knowledgeTypes = persistent.KnowledgeTypeNames;
            behaviourTypes = persistent.BehaviourTypeNames;
            this.bPersist = bPersist;
            convHandler = new ConversationDelegate(HandleConversation);
        }
        #endregion

        #region Public Methods


        /// <summary>
        /// Needs SetTemplate first, since the template's type supplies the behaviour and knowledge
        /// types to register. Types are registered before Configure and Initiate run, so the
        /// template can create instances of them in Initiate.
        /// </summary>
        public void Initiate(string configFile) 
        {
            //procedemos a wirear las propiedades de la plantilla
            AgentBehavioursAttribute compAttr = (AgentBehavioursAttribute)Attribute.GetCustomAttribute(template.GetType(), typeof(AgentBehavioursAttribute));
            if (compAttr != null)
            {
                typeContext.RegisterBehaviourTypes(compAttr.Types);
            }

            AgentKnowledgesAttribute knowAttr = (AgentKnowledgesAttribute)Attribute.GetCustomAttribute(template.GetType(), typeof(AgentKnowledgesAttribute));
            if (knowAttr != null)
            {
                typeContext.RegisterKnowledgeTypes(knowAttr.Types);
            }
            // A null path skips configuration, whereas a Configure that returns false aborts the
            // call before the template is initiated.
            if (configFile != null)
            {
                bool leida = template.Configure(configFile);
                if (!leida)
                {
                    throw new AgentServiceException("Unexpected error reading: " + configFile);
                }
            }
            template.Initiate(factoryContext);
            // With a path such as "conf/agent.xml" this stores "agent.xml".
            configFileName = Path.GetFileName(configFile);
        }
        /// <summary>
        /// Habilitar el agente.
        /// </summary>
        public void Activate()
        {
            // Needs Bind first because each behaviour receives a clone of the bound runtime. The
            // activation event is raised before the behaviours are bound or started.
            if (activateAgent != null)
            {
                activateAgent(this.AID);
            }
            lock (behaviours)
            {
                foreach (AgentService.Agent.Behaviour.Behaviour comp in behaviours)
                {
                    // Each behaviour gets its own runtime clone made for it, and binding happens
                    // under the collection lock so no behaviour is added halfway through.
                    comp.Bind(this.runtime.Clone(comp));
                }
            }
            // Starting happens after every behaviour is bound, so none runs without its runtime.
            scheduler.StartAll();
        }

        /// <summary>
        /// Método para asignar la plantilla al agente sin pasar por su construcción.
        /// </summary>
        /// <param name="template"></param>
        public void SetTemplate(AgentTemplate template)
        {
            this.template = template;
            // Non-persistent agents keep the template but do not record its type name.
            if (bPersist)
            {
                persistent.SetTemplateName(template.GetType().FullName);
            }
        }








        /// <summary>
        /// Inform agent of a completed move and whether we are the source
        /// or destination instance. If we are the source, the agent's
        /// operation is terminated.
        /// </summary>
        /// <param name="bIsSourceInstance">bool Am I the source?</param>
        public void CommitMove(bool bIsSourceInstance)
        {
            // Only the source side shuts down: its template is terminated, its state reset to
            // AS_NULL and the terminate event raised; the destination instance does nothing here.
            // The agent is not unbound in this path.
            if (bIsSourceInstance)
            {
                //llamamos al terminate de la plantilla
                template.Terminate();
                state = AgentState.AS_NULL;
                if (terminateAgent != null)
                {
                    terminateAgent(this.AID);
                }
            }
        }

        /// <summary>
        /// Asigna al agente el entorno en el que debe operar.
        /// </summary>
        /// <param name="runtime">Entorno de trabajo.</param> 
        public void Bind(AgentService.Agent.Runtime.IRuntimeEx runtime)
        {
            // Can be called again with a new runtime; the proxy object is kept, and the gate is
            // opened only while the services are subscribing.
            this.runtime = runtime;
            if(this.eventProxy == null)
            {
                //El agente crea una instancia para recepcionar eventos.
                this.eventProxy = new DefaultAgentEventProxy(this);
            }

            //Le decimos el objeto a través del cual el substrato capta los eventos.
            this.eventProxy.bForwardEvents = true;
            // Each service receives the proxy and subscribes through it; Unbind undoes these in
            // reverse order.
            this.runtime.PersistenceSvc.BindEvents(this.eventProxy);
            this.runtime.MessageSvc.BindEvents(this.eventProxy);
            this.runtime.LogSvc.BindEvents(this.eventProxy);
            this.runtime.WPageSvc.BindEvents(this.eventProxy);
            this.runtime.YPageSvc.BindEvents(this.eventProxy);

            //El agente se suscribe al servicio de mensajes del entorno.
            this.runtime.MessageSvc.OnIncomingConversation += convHandler;
            // Closing the gate after subscribing means any later subscription attempt through the
            // proxy is ignored until Unbind opens it again.
            this.eventProxy.bForwardEvents = false;
        }

        /// <summary>
        /// Inicializa el agente con un estado conocido, es el método que usaremos más habitualmente
        /// para regenerar un agente
        /// </summary>
        /// <param name="agentPersistent">Información de inicialización.</param>
        public virtual void ResumeFrom(AgentPersistent agentPersistent)
        {

            // The incoming object becomes the live persistence snapshot, so later changes to the
            // agent are written into it.
            persistent = agentPersistent;
            // A new collection is used, rather than clearing the old one, so knowledges from
            // before the resume drop out of PersistChanges, which only persists members of the
            // current collection.
            if (knowledges.Count != 0)
            {
                //limpiamos los knowledges que pudiera haber, creando 
                //uno nuevo y liberanto la refencia al antiguo
                knowledges = new KnowledgeCollection();
            }

            knowledgeTypes = agentPersistent.KnowledgeTypeNames;
            behaviourTypes = agentPersistent.BehaviourTypeNames;

            // Knowledges whose type name matches no loaded type are skipped without error, so a
            // behaviour that refers to them receives null in that slot.
            for (int i = 0; i < agentPersistent.PersistedKnowledges.Count; i++)
            {
                KnowledgePersistent kp = agentPersistent.PersistedKnowledges[i];
                Type tipo = findTypeByName(kp.TypeName);
                if (tipo != null)
                {
                    //lo creamos dinámicamente y lo listamos
                    ConstructorInfo cInfo = tipo.GetConstructor(Type.EmptyTypes);
                    // The type needs a public parameterless constructor; the restored state comes
                    // afterwards from ResumeFrom.
                    Knowledge.Knowledge kl = cInfo.Invoke(new object[0]) as Knowledge.Knowledge;
                    kl.ResumeFrom(kp);
                    // Owner name is taken from the agent's current AID rather than from the
                    // persisted data, so the AID must be set before resuming.
                    kl.ownerName = AID.Name;
                    // Each restored knowledge reports its own changes back to PersistChanges.
                    kl.OnPersistKnowledge += new KnowledgeChangedDelegate(this.PersistChanges);
                    knowledges.Add(kl);
                }
            }

            // The existing behaviours are cleared from the collection only; they are not removed
            // from the scheduler here.
            if (behaviours.Count != 0)
            {
                behaviours.RemoveAll();
            }
            //generamos los comportamientos
            foreach (AgentService.Agent.Behaviour.BehaviourPersistent bp in agentPersistent.PersistedBehaviours)
            {
                // Constructor arguments are the behaviour name followed by its knowledges in the
                // order they are listed. For KnowledgeNames ["a","b"] this gives [name, knowledge
                // a, knowledge b]; when two knowledges share a name, the last one found wins.
                object[] attributes = new object[bp.KnowledgeNames.Length + 1];
                attributes[0] = bp.Name;
                for (int j = 1; j < attributes.Length; j++)
                    foreach (Knowledge.Knowledge kl in knowledges)
                    {
                        if (kl.Name.CompareTo(bp.KnowledgeNames[j - 1]) == 0)
                            attributes[j] = kl;
                    }
                attributes[0] = bp.Name;
                Type tipo = findTypeByName(bp.BehaviourTypeName);
                if (tipo != null)
                {

                    // Activator picks a constructor that fits the argument list, so the behaviour
                    // type needs one that takes the name and that many knowledge arguments.
                    AgentService.Agent.Behaviour.Behaviour compo = Activator.CreateInstance(tipo, attributes) as AgentService.Agent.Behaviour.Behaviour;
                    lock (behaviours)
                    {
                        Behaviours.Add(compo);
                    }
                    compo.SetOwner(this);
                    // Restored behaviours are added to the scheduler with their saved state but
                    // are not started and raise no new-behaviour event; Activate starts them.
                    compo.State = bp.State;
                    scheduler.Add(compo);
                }
            }
            //inicializamos la plantilla
            this.template.Resume(this.typeContext, this.factoryContext);
            // The state is taken from the persisted data only after the template has resumed.
            state = persistent.State;


        }

        /// <summary>
        /// Encontrar un tipo en todos los ensamblados por su nombre.
        /// </summary>
        /// <param name="typeName">Nombre del tipo.</param>
        /// <returns>Tipo encontrado.</returns>
        private Type findTypeByName(string typeName)
        {
            // Assemblies are searched in the order the domain returns them, and the first that
            // knows the namespace-qualified name wins; if none does, null is returned.
            Assembly[] asses = AppDomain.CurrentDomain.GetAssemblies();
            Type tipo = null;
            foreach (Assembly a in asses)
            {
                tipo = a.GetType(typeName);
                if (tipo != null)
                {
                    break;
                }
            }
            return tipo;
        }



        /// <summary>
        /// Obtener información de persistencia del agente.
        /// </summary>
        /// <returns>AgentPersistent</returns>
        public AgentPersistent GetPersistent() 
        {
            // Returns null for non-persistent agents; otherwise it refreshes and returns the same
            // persistent object, not a copy.
            if (bPersist)
            {
                // The knowledge snapshots are rebuilt from scratch on each call, so removed
                // knowledges disappear from the saved data.
                persistent.PersistedKnowledges.RemoveAll();
                foreach (Knowledge.Knowledge kl in knowledges)
                {
                    persistent.PersistedKnowledges.Add(kl.GetPersistent());
                }
                lock (behaviours)
                {
                    foreach (Behaviour.Behaviour comp in behaviours)
                    {
                        // Only the states of behaviours already in PersistedBehaviours are
                        // updated, matched by name; this loop adds no new entries.
                        foreach (BehaviourPersistent cp in persistent.PersistedBehaviours)
                        {
                            if (comp.Name.CompareTo(cp.Name) == 0)
                                cp.State = comp.State;
                        }
                    }
                }

                // Copies the current state, including values set directly on the field that
                // bypassed the State setter.
                persistent.SetState(this.state);
                return persistent;
            }

            return null;
        }

        /// <summary>
        /// Every incoming conversation gets a new agent context, and the template decides how to
        /// answer it.
        /// </summary>
        private void HandleConversation(Object sender, ConversationArgs args)
        {
            template.HandleConversation(new AgentService.Agent.Runtime.DefaultAgentContext(this), args);
        }

        #endregion Public Methods
        #region Behaviour



        /// <summary>
        /// Método para añadir y arrancar un referencia a Behaviour en el agente.
        /// </summary>
        /// <param name="behaviour">Referencia a behaviour.</param>
        public void SubmitBehaviour(Behaviour.Behaviour behaviour, bool bStart)
        {
            // The behaviour goes into the collection and the scheduler before any event is raised,
            // so listeners can already find it.
            lock (behaviours)
            {
                behaviours.Add(behaviour);
            }
            scheduler.Add(behaviour);
            if (newBehaviour != null)
            {
                newBehaviour(this, new BehaviourArgs(behaviour.GetType(), behaviour.Name, behaviour.State));
            }

            // Binding happens only on start, so with bStart true the agent must already be bound
            // to a runtime.
            if (bStart)
            {
                behaviour.Bind(this.runtime.Clone(behaviour));
                scheduler.Start(behaviour);
            }
        }

        /// <summary>
        /// Método para suspender la ejecución de behaviour del agente.
        /// </summary>
        /// <param name="behaviour">Referencia a behaviour.</param>
        public void SuspendBehaviour(Behaviour.Behaviour behaviour)
        {
            // The event reports the behaviour's state as read after the scheduler has suspended
            // it.
            scheduler.Suspend(behaviour);
            if (suspendBehaviour != null)
            {
                suspendBehaviour(this, new BehaviourArgs(behaviour.GetType(), behaviour.Name, behaviour.State));
            }
        }

        /// <summary>
        /// Método para suspender la ejecución de todos los behaviours del agente.
        /// </summary>
        public void SuspendAllBehaviours()
        {
            scheduler.SuspendAll();
            if (suspendBehaviour != null)
            {
                // A null name with the base behaviour type is how the event tells listeners that
                // all behaviours are meant.
                suspendBehaviour(this, new BehaviourArgs(typeof(Behaviour.Behaviour), null, BehaviourState.Suspended));
            }
        }

        /// <summary>
        /// Método para reanudar la ejecución de un behaviour del agente.
        /// </summary>
        /// <param name="behaviour">Referencia a behaviour.</param>
        public void WakeUpBehaviour(Behaviour.Behaviour behaviour)
        {
            // The event carries the state as read after the scheduler has acted.
            scheduler.WakeUp(behaviour);
            if (wakeUpBehaviour != null)
                wakeUpBehaviour(this, new BehaviourArgs(behaviour.GetType(), behaviour.Name, behaviour.State));
        }

        /// <summary>
        /// Método para reanudar la ejecución de todos los behaviours del agente.
        /// </summary>
        public void WakeUpAllBehaviours()
        {
            scheduler.WakeUpAll();
            if (wakeUpBehaviour != null)
                wakeUpBehaviour(this, new BehaviourArgs(typeof(Behaviour.Behaviour), null, BehaviourState.Running));
        }

        /// <summary>
        /// Método para remover la referencia de un behaviour del agente.
        /// </summary>
        /// <param name="behaviour">Referencia a behaviour.</param>
        public void RemoveBehaviour(Behaviour.Behaviour behaviour)
        {
            // Whether this was the last behaviour is decided under the collection lock and passed
            // in the terminate event, so listeners can tell when the agent is going away.
            bool bEmpty = false;
            scheduler.Remove(behaviour);
            lock (behaviours)
            {
                behaviours.Remove(behaviour);
                if (behaviours.Count == 0)
                {
                    bEmpty = true;
                }
            }
            if (terminateBehaviour != null)
            {
                terminateBehaviour(this, new BehaviourArgs(behaviour.GetType(), behaviour.Name, behaviour.State, bEmpty));
            }
            // Removing the last behaviour ends the agent: release, template terminate,
            // AS_TERMINATED, terminate event, then unbinding from the runtime's services.
            if (bEmpty)
            {
                //indicamos a la plataforma que queremos desregistrar
                if (releaseAgent != null)
                    releaseAgent(this.aid);
                //llamamos a la plantilla si nuestro ciclo de vida termina
                this.template.Terminate();
                state = AgentState.AS_TERMINATED;
                if (terminateAgent != null)
                {
                    terminateAgent(this.AID);
                }
                this.Unbind();
            }
            else
            {
                // Otherwise a persistent agent drops the entry from its saved behaviours and
                // publishes a fresh snapshot through OnPersistAgent.
                if (bPersist)
                {
                    lock (persistent.PersistedBehaviours)
                    {
                        persistent.PersistedBehaviours.Remove(behaviour);
                    }
                    if (persistAgent != null)
                    {
                        persistAgent(this, new PersistenceEventArgs(this.GetPersistent()));
                    }
                }
            }
        }
        /// <summary>
        /// Remueve todos los behaviours.
        /// </summary>
        public void RemoveAllBehaviours()
        {
            // Stop runs first, which terminates the template and unbinds from the runtime before
            // the collection is cleared; the event then reports that the agent is empty.
            Stop();
            lock (behaviours)
            {
                behaviours.RemoveAll();
            }
            if (terminateBehaviour != null)
            {
                terminateBehaviour(this, new BehaviourArgs(typeof(Behaviour.Behaviour), null, BehaviourState.Unknown, true));
            }
        }

        /// <summary>
        /// Each name starts at most the first behaviour with that name; names that match nothing
        /// are ignored. These behaviours are not bound here, so they are expected to have been
        /// bound before.
        /// </summary>
        public void StartBehaviours(params string[] behaviourNames)
        {
            foreach (string bName in behaviourNames)
            {
                lock (behaviours)
                {
                    foreach (Behaviour.Behaviour behaviour in behaviours)
                    {
                        if (behaviour.Name.Equals(bName))
                        {
                            scheduler.Start(behaviour);
                            if (startBehaviour != null)
                                startBehaviour(this, new BehaviourArgs(behaviour.GetType(), behaviour.Name, behaviour.State));
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts every scheduled behaviour; the event uses a null name to mean all of them.
        /// </summary>
        public void StartAllBehaviours()
        {
            scheduler.StartAll();
            if (startBehaviour != null)
            {
                startBehaviour(this, new BehaviourArgs(typeof(Behaviour.Behaviour), null, BehaviourState.Running));
            }
        }
        #endregion

        #region Stop Methods

        public void Stop() 
        {
            Stop(false);
        }

        /// <summary>
        /// A normal stop clears the scheduler, passing true only for non-persistent agents, then
        /// releases the agent, terminates the template and raises the stop event. An abort skips
        /// all of that, but both paths unbind and close the log session keyed by this instance's
        /// hash code.
        /// </summary>
        public void Stop(bool bAbort)
        {
            if (!bAbort)
            {
                scheduler.RemoveAll(!bPersist);
                if (releaseAgent != null)
                {
                    releaseAgent(this.aid);
                }
                template.Terminate();
                if (stopAgent != null)
                {
                    stopAgent(this.aid);
                }
            }
            Unbind();
            runtime.LogSvc.CloseSession(GetHashCode());
        }
        #endregion

        #region Knowledge management

        /// <summary>
        /// Mirrors Bind in reverse order, with the proxy gate open so the services' unsubscriptions
        /// reach the agent's events.
        /// </summary>
        private void Unbind()
        {
            this.eventProxy.bForwardEvents = true;
            runtime.YPageSvc.UnbindEvents(eventProxy);
            runtime.WPageSvc.UnbindEvents(eventProxy);
            runtime.LogSvc.UnbindEvents(eventProxy);
            runtime.MessageSvc.UnbindEvents(eventProxy);
            runtime.PersistenceSvc.UnbindEvents(eventProxy);
            runtime.MessageSvc.OnIncomingConversation-= convHandler;
            this.eventProxy.bForwardEvents = false;
           
        }
        /// <summary>
        /// The whole operation runs under the knowledge collection lock. It throws if the behaviour
        /// already holds any lock. When a requested knowledge is already locked, it calls the
        /// behaviour's ReleaseKnowledge before throwing, so locks taken earlier in this call do not
        /// stay held.
        /// </summary>
        public void LockKnowledge(Behaviour.Behaviour lockingBehaviour, params Knowledge.Knowledge[] myKnowledgeList)
        {
            lock (knowledges)
            {
                foreach (Knowledge.Knowledge pKl in knowledges)
                {
                    if (pKl.IsLockedBy(lockingBehaviour))
                        throw new KnowledgeLockedException(pKl.Name);
                }
                foreach (Knowledge.Knowledge knowledgeToLock in myKnowledgeList)
                {
                    foreach (Knowledge.Knowledge pKl in knowledges)
                    {
                        // Matching is by name against the agent's own instances, so the objects
                        // passed in only supply names.
                        if (pKl.Name.Equals(knowledgeToLock.Name))
                        {
                            if (!pKl.IsLocked)
                            {
                                pKl.Lock(lockingBehaviour);
                                break;
                            }
                            else
                            {
                                lockingBehaviour.ReleaseKnowledge(true);
                                throw new KnowledgeLockedException(pKl.Name);
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        public void PersistChanges(Object sender)
        {
            // Only knowledges in the current collection are persisted; senders from before a
            // ResumeFrom, or of another type, are ignored.
            Knowledge.Knowledge knowledge = sender as Knowledge.Knowledge;
            if (knowledge != null)
            {
                lock (knowledges)
                {
                    if (knowledges.Contains(knowledge))
                    {
                        runtime.PersistenceSvc.PersistKnowledge(knowledge);
                    }
                }
            }
        }

        /// <summary>
        /// Unlocks every knowledge the behaviour holds and throws if it held none.
        /// </summary>
        public void ReleaseKnowledge(Behaviour.Behaviour releaseBehaviour)
        {
            lock (knowledges)
            {
                bool throwException = true;
                foreach (Knowledge.Knowledge pKl in knowledges)
                {
                    if (pKl.IsLockedBy(releaseBehaviour))
                    {
                        pKl.UnLock();
                        throwException = false;

                    }
                }
                if (throwException)
                {
                    throw new KnowledgeUnlockedException(releaseBehaviour.Name);
                }
            }
        }
        #endregion





    }
}
