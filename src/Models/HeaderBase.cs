/*
 * Builds the head for outgoing messages. The constructor stamps time as rounded whole Unix seconds
 * and a 32-hex-digit session id, and fromtype must be set before CreateToken, which derives token
 * from it and time.
 */
using System;
using System.Security.Cryptography;
using JKSXCommon;

using MT.MISCommon.Log;

namespace RENBETIX.Models
{
    public class HeaderBase
    {
        public String fromtype;
        public String sessionid;
        public String time;
        public String version;
        public String token;

        public HeaderBase()
        {
            //时间是从开始计时。
            TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            time = Convert.ToInt64(ts.TotalSeconds).ToString();
            sessionid = CreateSession();
        }

       
        public void CreateToken()
        {
            token = BaseFunc.CreateToken(Config.SecretKey, fromtype, time);
        }


        public String CreateSession()
        {
            return Guid.NewGuid().ToString("N");

        }

    }


}
