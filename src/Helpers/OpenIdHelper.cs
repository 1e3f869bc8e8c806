/*
 * Keeps a per-phone OpenId list in IniConfig\OpenId.ini, under section OpenIdInfo and key user, as
 * JSON encrypted by XXTeaHelper with ComputerSignHelper.MacId() as the key. GetOpenId decrypts the
 * list and returns the entry for LoginUserModel.phone. WriteOpenId reads the same list, appends an
 * entry for that phone and writes the list back encrypted. Both take the phone from
 * LoginUserModel, so it must be set before either call. The file reads back only where MacId()
 * returns the value it was written with.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using TELNERIO.Domain;
using TELNERIO.Domain.Helpers;
using TELNERIO.MQTT.Model;

namespace TELNERIO.MQTT.Helpers
{
    [Description("做一些与OpenId 有关的功能")]
    public static class OpenIdHelper
    {
        public static string GetOpenId()
        {
           
            try
            {
                // Without a logged-in phone there is nothing to match, so the file is not read at
                // all.
                if (LoginUserModel.phone==null)
                {
                    return string.Empty;
                }
                 IniHelper ini = new IniHelper($"{AppDomain.CurrentDomain.BaseDirectory}IniConfig\\OpenId.ini");
                string openIdModelString=ini.IniReadValue("OpenIdInfo", "user");
                List<OpenIdModel> ListOpenIdModel = null;
                // An empty entry leaves ListOpenIdModel null. The lookup below then throws, and
                // the catch turns that into an empty string, the same result as no match.
                if (!string.IsNullOrWhiteSpace(openIdModelString))
                {
                    ListOpenIdModel = JsonHelper.JsonDeserializeByObj<List<OpenIdModel>>(XXTeaHelper.Decrypt(openIdModelString, ComputerSignHelper.MacId()));
                }

                OpenIdModel openIdModel = ListOpenIdModel.Where(t => t.Phone == LoginUserModel.phone).FirstOrDefault();
                if (openIdModel==null)
                {
                    return string.Empty;
                }
                return openIdModel.OpenId;
            }
            catch
            {
                return "";
            }
        }
        public static void WriteOpenId(string openId)
        {
            try
			{
				string path = $"{AppDomain.CurrentDomain.BaseDirectory}IniConfig";
				if (!Directory.Exists(path))
				{
					Directory.CreateDirectory(path);
				
				}
				IniHelper ini = new IniHelper($"{path}\\OpenId.ini");

				List<OpenIdModel> ListOpenIdModel = JsonConvert.DeserializeObject<List<OpenIdModel>>(XXTeaHelper.Decrypt(ini.IniReadValue("OpenIdInfo", "user"), ComputerSignHelper.MacId()));

				if (ListOpenIdModel == null)
				{
					ListOpenIdModel = new List<OpenIdModel>();
				}

				OpenIdModel openIdModel = new OpenIdModel();
				openIdModel.Phone = LoginUserModel.phone;

				openIdModel.OpenId = openId;

				ListOpenIdModel.Add(openIdModel);
				string openIdModelString = XXTeaHelper.Encrypt(JsonConvert.SerializeObject(ListOpenIdModel), ComputerSignHelper.MacId());
				ini.IniWriteValue("OpenIdInfo", "user", openIdModelString);

			}
			catch (Exception ex)
			{
				LogHelper.WriteLog($"写OpenId ini 文件 发生错误:{ex.Message}", LogType.ERROR);
			}
        }
    }
}
