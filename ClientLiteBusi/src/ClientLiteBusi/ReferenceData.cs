/*
 * Hands callers a firmware repository list; RefreshFirmwareRepository creates a new list and
 * returns it without adding entries.
 */
using ClientLite;
using ClientLiteDR;
using ClientLiteUtils;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Text.Json;

namespace ClientLiteBusi
{
    public class ReferenceData
    {
        public static List<cFirmwareRespositoryDR> RefreshFirmwareRepository()
        {
            List<cFirmwareRespositoryDR> firmwareDRS = new List<cFirmwareRespositoryDR>();
            // nothing for now
            return firmwareDRS;
        }
    }
}
