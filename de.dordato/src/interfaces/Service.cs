namespace de.dordato.interfaces
{
/// <summary>
/// Life cycle of a service: Initialize, Start, Stop and DeInitialize, in this order.
/// </summary>
public interface Service
{
   void Initialize();
   void Start();
   void Stop();
   void DeInitialize();
}

}
