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
            string sup = Dns.GetHostName();
            IPAddress[] localIp = Dns.GetHostAddresses(sup);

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
