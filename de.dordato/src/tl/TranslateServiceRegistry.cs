/*
 * Holds translate services by string key, with one lazily created shared instance. The constructor
 * registers a SimpleTranslateService under "", which DefaultTranslateService returns. Replacing a
 * key moves the old service's clients to the new one and de-initializes the old service. Remove
 * and Clear drop entries without either step.
 */
namespace de.dordato.tl 
{
    using System;
    using System.Collections;
	using de.dordato.interfaces;
    using de.dordato.tl;
    
    /// <summary>
    /// Registry of the available translate services.
    /// </summary>
    public class TranslateServiceRegistry
    {
		///<summary>
		/// _Instance
		///</summary>
		static private TranslateServiceRegistry _Instance;
		public static TranslateServiceRegistry Instance 
		{
		    get
		    {
		        // Created on first access, with no locking.
		        if (_Instance == null)
		        {
		            _Instance = new TranslateServiceRegistry();
				}
		        return _Instance;
			}
		}
		
        private Hashtable translateServices = new Hashtable();
        
        public TranslateServiceRegistry()
        {
            Add("", new SimpleTranslateService());
		}
        
        public void Add(string key, de.dordato.interfaces.TranslateService value)
        {
            // The indexer gives null for an unknown key, so a new key skips the handover. An
            // existing one is removed first so that Hashtable.Add does not reject the duplicate.
            TranslateService tsPrev = this[key];
            if (tsPrev != null)
            {
                translateServices.Remove(key);
                foreach(TranslateClient client in tsPrev.TranslateClients)
                {
                    tsPrev.RemoveTranslateClient(client);
                    value.AddTranslateClient(client);
                }
                tsPrev.DeInitialize();
            }
            // The service's ID is set to its key.
            value.ID = key;
            translateServices.Add(key, value);
        }
        
        public void Remove(string key)
        {
            translateServices.Remove(key);
        }

        public void Clear()
        {
            // This also drops the "" entry, after which DefaultTranslateService returns null.
            translateServices.Clear();
        }

        public string[] Keys
        {
            get
            {
                // Copies the keys into a new array, which does not change when the registry
                // changes later.
                string[] keys = new string[translateServices.Keys.Count];
                translateServices.Keys.CopyTo(keys, 0);
                return keys;
            }
        }

        public TranslateService this[string key]
        {
            get
            {
                return (TranslateService) translateServices[key];
            }
            set
            {
                // Assigning through the indexer goes through Add, so it does the same client
                // handover.
                Add(key, value);
            }
        }

        public TranslateService DefaultTranslateService 
        {
            get
            {
                return this[""];
            }
        }
    }
}
