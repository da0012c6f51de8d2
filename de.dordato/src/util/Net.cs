/*
 * Checks whether a host is reachable with one ICMP echo carrying a 32-byte payload, DontFragment
 * set and a 500 ms timeout, returning true only on IPStatus.Success. Failures are described in the
 * caller's NameValueList: a PingException records the host and the exception messages and returns
 * false, and a non-success reply records the address, round-trip time and status. Any other
 * exception is handed to ErrorHandling.Raise.
 */
using System;
using System.Text;
using System.Net.NetworkInformation;
using System.ServiceProcess;

namespace de.dordato.util {
    public class Net {
        public static bool PingHost(string sIpUri, NameValueList nvlErrorInfos) {
            Ping pingSender = new Ping();

            // Create a buffer of 32 bytes of data to be transmitted.
            PingOptions options = new PingOptions();
            options.DontFragment = true;
            string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
            byte[] buffer = Encoding.ASCII.GetBytes(data);
            int timeout = 500;
            PingReply reply = null;
            try {
                reply = pingSender.Send(sIpUri, timeout, buffer, options);
            }
            catch (PingException pe) {
                nvlErrorInfos.PutProperty("Host IP address", sIpUri);
                nvlErrorInfos.PutProperty("Ping exception", pe.Message);
                nvlErrorInfos.PutProperty("Ping inner exception", pe.InnerException.Message);
                return false;
            } catch (Exception e) {
                ErrorHandling.Raise(e);
            }
            if (reply.Status != IPStatus.Success) {
                nvlErrorInfos.PutProperty("Host IP address", reply.Address == null? sIpUri : reply.Address.ToString());
                nvlErrorInfos.PutProperty("RoundTrip time", reply.RoundtripTime.ToString());
                nvlErrorInfos.PutProperty("Status", reply.Status.ToString());
            }
            return (reply.Status == IPStatus.Success);
        }
    }
}
