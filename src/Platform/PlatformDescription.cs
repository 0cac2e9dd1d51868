/*
 * Describes a platform by a fixed name plus three settable values: whether it is dynamic, whether
 * it is mobile, and a transport profile string. The name can only be set through a constructor.
 * The short constructor leaves the other values at their defaults. The class is marked
 * serializable.
 */
using System;

namespace AgentService.Platform
{
    [Serializable]
    public class PlatformDescription : IPlatformDescription
    {
        private string name;

        public string Name
        {
            get { return name; }
        }
        private bool dynamic = false;

        #region IPlatformDescription Members
        public bool Dynamic
        {
            get
            {
                return dynamic;
            }
            set
            {
                dynamic = value;
            }
        }

        #endregion

        private bool mobility = false;
        #region IPlatformDescription Members

        public bool Mobile
        {
            get
            {
                return mobility;
            }
            set
            {
                mobility = value;
            }
        }

        private string transportProfile = String.Empty;
        #endregion

        #region IPlatformDescription Members

        public string TransportProfile
        {
            get
            {
                return transportProfile;
            }
            set
            {
                // A null value is ignored, so the profile keeps its previous value.
                if (value != null)
                    transportProfile = value;
            }
        }

        #endregion

        public PlatformDescription(string pName, bool isDyn, bool isMob, string transProf)
        {
            name = pName;
            dynamic = isDyn;
            mobility = isMob;
            // Unlike the setter, this assignment has no null check, so a null transProf is stored
            // as is.
            transportProfile = transProf;
        }

        /// <summary>
        /// The other fields keep their initializers: dynamic and mobility are false, and
        /// transportProfile is String.Empty.
        /// </summary>
        public PlatformDescription(string pName)
        {
            name = pName;
        }
    }
}
