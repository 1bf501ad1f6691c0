using System.Data;
using System.Net;
using System.Windows;

#if ANDROID
    using Newtonsoft.Json;
    
    
#endif
namespace DraveTra.Usuarios
{
    public class DataAplication
    {
        private static DataAplication instance;
        public DataTable dt { get; set; }
        public DataTable dtConfig { get; set; }
        public string ipUser { get { return GetIpUser(); } }
        public static DataAplication GetInstance()
        {
            if (instance == null)
            {
                instance = new DataAplication();
            }
            return instance;
        }
        private string GetIpUser()
        {
            string ip = "";
            IPAddress[] localIp = Dns.GetHostAddresses(Dns.GetHostName());

            foreach (IPAddress address in localIp)
            {
                if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    ip = address.ToString();
                }
            }
            return ip;
        }
      
    }
}
