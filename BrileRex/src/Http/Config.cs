/*
 * The settings of the local server and of the media server, read from Server.xml: each element under
 * the root sets the field of the same name. Fields that Server.xml leaves out keep their defaults.
 */
using System;
using System.Reflection;
using System.Xml;

namespace Http
{
    public class Config
    {
        // 톡 계정 (config.cfg 에서 읽음)
        public string AD_A = "";
        public string AD_S = "";
        public string AD_UA = "";
        public string AD_MyID = "";
        // 톡 서비스 주소: 비어 있으면 코드의 주소 그대로, 있으면 그 서버로 (http://host:port)
        public string TALK_URL = "";

        // 테마 빌드 서비스
        public static string VELRIVIA_A = "";
        public static string VELRIVIA_S = "";
        public static string VELRIVIA_UA = "";
        public string THEME_BUILD_URL = "http://themebuild.example"; // 이 주소의 uproj.php, cserv.php (http://host:port)

        // 로컬 서버와 Talk Proxy
        public string CONTENT_PATH = Common.Path.AppPath;
        public int SERVER_PORT = 8089;
        public string PROXY_SERVER_IP = "";
        public int PROXY_SERVER_PORT = 0;

        // 미디어 서버 (스트리밍)
        public string APP_PATH = Common.Path.AppPath;
        public string TEMP_PATH = Common.Path.MapPath("/temp");
        public string STREAMING_FFMPEG_PARAMS = "";
        public string BITRATE = "512";
        public string FPS = "24";
        public int V_HEIGHT = 0;

        public void Load(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                if (node.NodeType != XmlNodeType.Element) continue;
                FieldInfo field = typeof(Config).GetField(node.Name);
                if (field != null)
                    field.SetValue(this, Convert.ChangeType(node.InnerText.Trim(), field.FieldType));
            }
        }

        public static string GetSubString(string strSrc, string strStart, string strEnd)
        {
            return SServer.HttpStreaming.GetSubString(strSrc, strStart, strEnd);
        }
    }
}
