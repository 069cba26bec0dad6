using System.Collections.Generic;

namespace Calranex.UnityConnection.ClientWebRedirector
{
    /// <summary>
    /// One cluster keyed by a location object id that is never empty, holding at most two servers.
    /// </summary>
    public class ClusterData
    {
        public string LocationObjectId { get; private set; }
        //one cluster has 2 servers (in this case) and is associated with an iNet cluster
        public List<ServerData> Servers { get; private set; }

        //get a new data element for the location (usable in the cache and the server lists
        public ClusterData(string pLocationObjectId)
        {
            //don't allow an empty Id
            if (string.IsNullOrEmpty(pLocationObjectId))
                throw new System.ArgumentException("Empty location ID passed to ClusterData constructor");

            Servers = new List<ServerData>();
            LocationObjectId = pLocationObjectId;

            //no default constructor - or one must be provided to support serializtion
            //though even after doing so don't seem to be able to fully serialize the List<>
        }

        //dev note - edit servers require a remove and add to do in list.  Since visibility is private for servers 
        //it cannot be done in parent - such as the control.

        //add a new server to the list of available reference servers (warn on duplicates)
        public bool AddServer(ServerData pServer)
        {
            if (pServer == null)
            {
                Log.Error("Null server passed to AddReferenceServer in ClusterData.cs");
                return false;
            }

            // Duplicates are found with List.Contains, so the rule follows ServerData's own
            // equality.
            if (Servers.Contains(pServer))
            {
                Log.Warn("Identical server add request in ClusterData for server=" + pServer);
                return false;
            }

            //don't allow more than 2 servers per cluster
            if (Servers.Count == 2)
            {
                Log.Error("Attempting to add more than 2 servers to a cluster in AddReferenceServer on ClusterData.cs");
                return false;
            }

            // Only reached with 0 or 1 servers present, so the count never exceeds 2.
            Servers.Add(pServer);
            return true;
        }

        //clear the server list from this cluster to support rebuilding the server configs
        public void ClearServers()
        {
            // A new list is assigned rather than clearing the old one. A list reference read from
            // Servers earlier keeps its old entries.
            Servers =new List<ServerData>();
        }

        /// <summary>
        /// This text is shown as-is on the cluster view page.
        /// </summary>
        public override string ToString()
        {
            //dump the cluster info - focus on the location object which is a constant between the two source objects
            var returnValue = "Cluster for location:" + LocationObjectId;

            //dump the servers - which are variable
            foreach (var t in Servers)
                returnValue += System.Environment.NewLine+"    " + t;

            return returnValue;
        }
    }

}
