/*
 * Holds a watched PVI object together with its boolean force object; both properties are plain
 * get/set fields with no checks, so either may be null.
 */
using de.dordato.pm.winforms;

namespace de.dordato.framework.matrix
{
    public class PviWatchObject
    {
        private PviObject pviObject;
        public PviObject PviObject 
        {
            get { return pviObject; }
            set { pviObject = value; }
        }

        private PviBool pviForceObject;
        public PviBool PviForceObject 
        {
            get { return pviForceObject; }
            set { pviForceObject = value; }
        }
    }
}
