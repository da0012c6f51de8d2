/*
 * Decides whether this machine is activated by deriving two 15-character codes from each product
 * code with SHA1 and comparing them with the activation code held in the setup data or, failing
 * that, in the registry. A match found in the setup data is copied to the registry, a match found
 * in the registry is copied back into the setup data, and the first match returns true. If no
 * product code matches, the result comes from comparing a SHA1 value built from the entry
 * assembly's name and title with the application's unique id. The public property caches nothing,
 * so every read repeats all checks and registry access.
 */
using System;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Web.Security;
using System.Reflection;

using de.dordato.pm.core;

namespace de.dordato.framework.matrix
{ 
    public class LocalMessageAppearance
    {
        /// <summary>
        /// Each read calls isLocalMessageAppearance again, which can write to the registry and to
        /// the setup data.
        /// </summary>
        public static bool IsLocalMessageAppearance
        {
            get
            {
                return isLocalMessageAppearance();
            }
        }

        /// <summary>
        /// Liefert true, wenn das SoftwareNewsStartSystem auf diesem PC gewünscht ist.
        /// Der ActivationCode wird in der Registry unter Software\Pritevel\Matrix\ActivationCode hinterlegt.
        /// </summary>
        /// <returns></returns>
        static bool isLocalMessageAppearance()
        {
         	
            // Every product code is tried in turn; an empty array goes straight to the
            // assembly-hash fallback.
            string[] devDotNetActivationCodes = MF.Services.getProductCode();
            RegistryKey registryKey = null;
            try
            {
                // CreateSubKey opens the key or creates it; if the machine hive throws for lack of
                // rights, the per-user hive is used instead, so the two hives can hold different
                // values.
                registryKey = Registry.LocalMachine.CreateSubKey(@"Software\Pritevel\Matrix");
            }
            catch
            {	// am Store als Benutzer ohne Admin Rechte
                registryKey = Registry.CurrentUser.CreateSubKey(@"Software\Pritevel\Matrix");
            }
            foreach (string devDotNetActivationCode in devDotNetActivationCodes)	// Abarbeitung aller im Softwareverzeichnis erzeugten Software-Varianten.
            {
                try
                {
                    #region DotNetActivationCode(15) bzw EigenerProduktSchlüssel für CS-Lizenzen bilden
                    // A code shorter than 15 characters makes Substring throw; the catch below
                    // then skips that code. The tail T is reordered as T[7..11] + T[0..8] +
                    // T[11..14] (18 characters), hashed, and characters 17 to 31 of the 40-digit
                    // hex digest become the code.
                    string devDotNetActivationCode15 = devDotNetActivationCode.Substring(devDotNetActivationCode.Length - 15).ToUpper();
                    // erzeuge aus devDotNetActivationCode die letzten 15 Zeichen = devDotNetActivationCode15
                    string DotNetActivationCode15 =
                        FormsAuthentication.HashPasswordForStoringInConfigFile(devDotNetActivationCode15.Substring(7, 5)
                        + devDotNetActivationCode15.Substring(0, 9) + devDotNetActivationCode15.Substring(11, 4), "SHA1")
                        .Substring(17, 15).ToUpper();
                    // Same reordered tail as above, but prefixed with the whole upper-cased
                    // product code before hashing, giving a second accepted variant.
                    string DotNetActivationCodeCS = FormsAuthentication.HashPasswordForStoringInConfigFile(devDotNetActivationCode.ToUpper()
                        + devDotNetActivationCode15.Substring(7, 5) + devDotNetActivationCode15.Substring(0, 9)
                        + devDotNetActivationCode15.Substring(11, 4), "SHA1").Substring(17, 15).ToUpper();
                    // If the stored value is missing, ToUpper throws and the catch moves on to the
                    // next product code.
                    string activateValue = MF.Services.PmDataViewForSetup.GetValue("System.ActivationCode", 0).ToUpper();
                    if ((DotNetActivationCode15 == activateValue) || (DotNetActivationCodeCS == activateValue))
                    {
                        // Ergebnis der Software-ActivationCode wird gespeichert.
                        try
                        {
                            // The stored value is written in its original case; a failed registry
                            // write is ignored and the method still returns true.
                            registryKey.SetValue("ActivationCode", MF.Services.PmDataViewForSetup.GetValue("System.ActivationCode", 0));
                        }
                        catch
                        {
                        }
                        return (true);
                    }
                    else
                    {	// trotzdem ActiveCode in der Registry abfragen.
                        // A missing registry value gives null, so ToUpper throws and the catch
                        // moves on to the next product code.
                        string ActivationCode = (string)registryKey.GetValue("ActivationCode");
                        if ((ActivationCode.ToUpper() == DotNetActivationCode15) || (ActivationCode.ToUpper() == DotNetActivationCodeCS))
                        {
                            // Restores the setup data from the registry so the next check can
                            // succeed without it.
                            MF.Services.PmDataViewForSetup.SetValue("System.ActivationCode", 0, ActivationCode);
                            return (true);
                        }
                    }
                    #endregion
                }
                catch
                {
                 	
                }
            }
            // Reached only when no product code matched either source.
            return (isGlobalMessageAppearance());

        }

        /// <summary>
        /// Bilde die Software UniqueId ohne Bindestriche.
        /// Bilde aus dem aktuellen AssemblyName + AssemblyTitle einen Hashcode.
        /// Ist der AssemblyHash der gleiche wie die UniqueId,
        /// so ist die Anwendung eine Produktanwendung.
        /// </summary>
        /// <returns></returns>
        static bool isGlobalMessageAppearance()
        {
            // Without a unique id the result is false and no hashing is done.
            if (MF.Services.ApplicationUniqueId != null)
            {
                string applicationUniqueId32 = MF.Services.ApplicationUniqueId.Replace("-", "");

                // This start value contains dashes, so it can never equal the dash-free id; it
                // stays only when the hashing below throws.
                string assemblyHash32 = "--xxXxx--";
                #region bilde Produkt32
                try
                {
                    string name = "";
                    // Any exception here, such as a null entry assembly, leaves assemblyHash32 at
                    // its start value.
                    string productName = Assembly.GetEntryAssembly().GetName().Name;
                    object[] attributesTitle = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                    if (attributesTitle.Length > 0)
                    {
                        AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributesTitle[0];
                        // An empty or missing title leaves name empty, so the second hash covers
                        // only the slice of the first digest.
                        if (titleAttribute.Title.Length > 0)
                        {
                            name = titleAttribute.Title;
                        }
                    }
                    string assemblyHash32SHA1 =  // Bilde einen SHA1 HashCode vom ProductName
                        FormsAuthentication.HashPasswordForStoringInConfigFile(productName, "SHA1");
                    // Characters 13 to 20 of the first digest plus the title are hashed again;
                    // characters 9 to 38 of that digest (30 characters) are kept.
                    string assemblyHash32Hex =  // Bilde aus einem Teil davon und dem AssemblyTitle erneut einen SHA1 HashCode
                        FormsAuthentication.HashPasswordForStoringInConfigFile(assemblyHash32SHA1.Substring(13, 8) + name, "SHA1");
                    if (assemblyHash32Hex != null)
                        assemblyHash32 = assemblyHash32Hex.Substring(9, 30).ToUpper();
                }
                catch
                {
                }
                #endregion

                // The comparison is case-sensitive, so the id must be upper case to match.
                return (assemblyHash32 == applicationUniqueId32);
            }
            else return false;        	
        }

    }
}
