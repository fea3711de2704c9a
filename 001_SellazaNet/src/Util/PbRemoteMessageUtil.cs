/*
 * Builds text commands of the form (PBRemoting,fields...) with comma-separated fields and no
 * quoting. The class has no state, so any instance gives the same output. Most builders put the
 * target address second and the command name third, but some, such as the All variants, carry no
 * address. When a builder's guarded argument is null it returns string.Empty instead of a message,
 * and the guarded argument is not always the target address. Values are inserted as they are, so a
 * comma inside a file name or detail string adds a field to the output.
 */
using System.Net;
using System.Collections.Generic;
using Sellaza.Core.Models;

namespace Sellaza.Net.Util;

public class PbRemoteMessageUtil
{
    /// <summary>
    /// No null check. A null address is formatted as an empty field, giving
    /// (PBRemoting,,PBDeviceDetailsRequest,) when both addresses are null.
    /// </summary>
    public string GetPbDeviceDetailsRequestMessage(IPAddress targetAddress, IPAddress sourceAddress)
    {
        return $"(PBRemoting,{targetAddress},PBDeviceDetailsRequest,{sourceAddress})";
    }

    /// <summary>
    /// Guarded on targetAddress; details is inserted as given.
    /// </summary>
    public string GetPbDeviceDetailsReplyMessage(IPAddress targetAddress, string details)
    {
        if (targetAddress != null)
            return $"(PBRemoting,{targetAddress},PBDeviceDetailsReply,{details})";

        return string.Empty;
    }

    /// <summary>
    /// Carries only the source address, with no target field.
    /// </summary>
    public string GetPbInstalledVersionsMessage(IPAddress sourceAddress)
    {
        if (sourceAddress != null)
            return $"(PBRemoting,PBInstalledVersionsRequest,{sourceAddress})";

        return string.Empty;
    }

    /// <summary>
    /// Each version list is joined with | so it stays a single comma field. With target T, source
    /// S, pbVersions a and b and no wdVersions, the result is
    /// (PBRemoting,T,PBInstalledVersionsReply,S,a|b,). sourceAddress is not checked, and a null
    /// sequence makes string.Join throw.
    /// </summary>
    public string GetPbInstalledVersionsReplyMessage(IPAddress targetAddress, IPAddress sourceAddress,
        IEnumerable<string> pbVersions, IEnumerable<string> wdVersions)
    {
        if (targetAddress != null)
            return
                $"(PBRemoting,{targetAddress},PBInstalledVersionsReply,{sourceAddress},{string.Join("|", pbVersions)},{string.Join("|", wdVersions)})";

        return string.Empty;
    }

    /// <summary>
    /// Only localAddress is checked, so a null remoteAddress leaves the second field empty. The Wd
    /// and PbMenu log requests below behave the same.
    /// </summary>
    public string GetPbLogRequestMessage(IPAddress remoteAddress, IPAddress localAddress, int localPort,
        int repeatCount = 1)
    {
        if (localAddress != null)
            return $"(PBRemoting,{remoteAddress},PbLogRequest,{localAddress},{localPort},{repeatCount})";

        return string.Empty;
    }

    public string GetWdLogRequestMessage(IPAddress remoteAddress, IPAddress localAddress, int localPort,
        int repeatCount = 1)
    {
        if (localAddress != null)
            return $"(PBRemoting,{remoteAddress},WdLogRequest,{localAddress},{localPort},{repeatCount})";

        return string.Empty;
    }

    public string GetPbMenuLogRequestMessage(IPAddress remoteAddress, IPAddress localAddress, int localPort,
        int repeatCount = 1)
    {
        if (localAddress != null)
            return $"(PBRemoting,{remoteAddress},PbMenuLogRequest,{localAddress},{localPort},{repeatCount})";

        return string.Empty;
    }

    /// <summary>
    /// Differs from GetPbLogInfoMessage only in its command name, PbSendLogComplete instead of
    /// PbSendLogInfo.
    /// </summary>
    public string GetPbSendLogCompleteMessage(IPAddress remoteAddress, IPAddress localAddress, string fileName,
        long fileSize)
    {
        if (localAddress != null)
            return $"(PBRemoting,{remoteAddress},PbSendLogComplete,{localAddress},{fileName},{fileSize})";

        return string.Empty;
    }

    public string GetPbLogInfoMessage(IPAddress remoteAddress, IPAddress localAddress, string fileName, long fileSize)
    {
        if (localAddress != null)
            return $"(PBRemoting,{remoteAddress},PbSendLogInfo,{localAddress},{fileName},{fileSize})";

        return string.Empty;
    }

    /// <summary>
    /// Booleans are written as True or False and ints in decimal. Version V, mode 2, domain 0,
    /// delay 5, auto start on and check off give V,2,0,5,True,False after the command name.
    /// </summary>
    public string GetSetPbSettingsMessage(IPAddress deviceAddress, string selectedVersion, int mode, int domain,
        int autoStartDelay, bool autoStartEnable, bool checkProcessEnabled)
    {
        if (deviceAddress != null)
            return
                $"(PBRemoting,{deviceAddress},SetPandorasBoxSettings,{selectedVersion},{mode},{domain},{autoStartDelay},{autoStartEnable},{checkProcessEnabled})";

        return string.Empty;
    }

    /// <summary>
    /// deviceAddress only decides whether a message is built and does not appear in the text. The
    /// fields are version, mode, delay and enable flag.
    /// </summary>
    public string GetSetWdSettingsMessage(IPAddress deviceAddress, string selectedVersion, int mode, int autoStartDelay,
        bool autoStartEnable)
    {
        if (deviceAddress != null)
            return
                $"(PBRemoting,SetWidgetDesignerSettings,{selectedVersion},{mode},{autoStartDelay},{autoStartEnable})";

        return string.Empty;
    }

    public string GetSetPbVersionMessage(IPAddress deviceAddress, string selectedVersion)
    {
        if (deviceAddress != null)
            return $"(PBRemoting,{deviceAddress},SetPandorasBoxVersion,{selectedVersion})";

        return string.Empty;
    }

    /// <summary>
    /// As in the Wd settings builder, the address only gates the result and is not written.
    /// </summary>
    public string GetSetWdVersionMessage(IPAddress deviceAddress, string selectedVersion)
    {
        if (deviceAddress != null)
            return $"(PBRemoting,SetWidgetDesignerVersion,{selectedVersion})";

        return string.Empty;
    }

    /// <summary>
    /// Ten fields follow the command in the order shown, and the enum is written by its name. With
    /// defaults, local L and a file f of 100 bytes, the tail is
    /// L,51000,f,100,False,False,None,1,0,False.
    /// </summary>
    public string GetPbAppInstallRequestMessage(IPAddress remoteAddress, IPAddress localAddress, string fileName,
        long fileSize, int remotePort = 51000, bool isDelete = false, bool isSelect = false, PbApplications app = PbApplications.None,
        int repeatCount = 1, int domain = 0, bool isFullscreen = false)
    {
        if (localAddress != null)
            return
                $"(PBRemoting,{remoteAddress},PbAppInstallRequest,{localAddress},{remotePort},{fileName},{fileSize},{isDelete},{isSelect},{app},{repeatCount},{domain},{isFullscreen})";

        return string.Empty;
    }

    /// <summary>
    /// Guarded on remoteAddress, unlike the request builders above. The doubled comma leaves an
    /// empty seventh field, so fileSize is the eighth: PBRemoting, remote, command, local, retVal,
    /// fileName, empty, fileSize.
    /// </summary>
    public string GetPbInstallationCompleteFeedbackMessage(IPAddress remoteAddress, IPAddress localAddress, int retVal,
        string fileName, long fileSize)
    {
        if (remoteAddress != null)
            return
                $"(PBRemoting,{remoteAddress},PbInstallationCompleteFeedback,{localAddress},{retVal},{fileName},,{fileSize})";

        return string.Empty;
    }

    /// <summary>
    /// localAddress is unchecked and becomes an empty field when null.
    /// </summary>
    public string GetCloseConnectionMessage(IPAddress ipAddress, IPAddress localAddress, int repeatCount = 1)
    {
        if (ipAddress != null)
            return $"(PBRemoting,{ipAddress},CloseInstallerConnection,{localAddress},{repeatCount})";

        return string.Empty;
    }

    /// <summary>
    /// status defaults to Success and is inserted as given.
    /// </summary>
    public string GetGatherLogCloseConnectionMessage(IPAddress ipAddress, IPAddress localAddress,
        string status = "Success", int repeatCount = 1)
    {
        if (ipAddress != null)
            return $"(PBRemoting,{ipAddress},CloseGatherLogConnection,{localAddress},{status},{repeatCount})";

        return string.Empty;
    }

    /// <summary>
    /// localIpAddress.ToString() is called directly, so a null local address throws
    /// NullReferenceException instead of giving an empty field. The two builders after this one
    /// behave the same.
    /// </summary>
    public string GetPbInstallerFeedbackMessage(IPAddress ipAddress, IPAddress localIpAddress, string filename,
        long size)
    {
        if (ipAddress != null)
            return $"(PBRemoting,{ipAddress},PBInstallerFeedback,{localIpAddress.ToString()},{filename},{size})";
        return string.Empty;
    }

    public string GetPbInstallerReceivedFeedbackMessage(IPAddress ipAddress, IPAddress localIpAddress, string filePath,
        long fileSize)
    {
        if (ipAddress != null)
            return
                $"(PBRemoting,{ipAddress},PBInstallerReceivedFeedback,{localIpAddress.ToString()},{filePath},{fileSize})";
        return string.Empty;
    }

    public string GetPbVerifyInstallerFeedbackMessage(IPAddress ipAddress, IPAddress localIpAddress, string filePath,
        long fileSize)
    {
        if (ipAddress != null)
            return
                $"(PBRemoting,{ipAddress},PBVerifyInstallerFeedback,{localIpAddress.ToString()},{filePath},{fileSize})";

        return string.Empty;
    }

    /// <summary>
    /// The Install builders differ only in their command names: InstallPB, InstallWD and
    /// InstallPBMenu.
    /// </summary>
    public string GetPbInstallMessage(IPAddress ipAddress, string filename, long fileSize)
    {
        if (ipAddress != null)
            return $"(PBRemoting,{ipAddress},InstallPB,{filename},{fileSize})";

        return string.Empty;
    }

    public string GetWdInstallMessage(IPAddress ipAddress, string filename, long fileSize)
    {
        if (ipAddress != null)
            return $"(PBRemoting,{ipAddress},InstallWD,{filename},{fileSize})";

        return string.Empty;
    }

    public string GetPbMenuInstallMessage(IPAddress ipAddress, string filename, long fileSize)
    {
        if (ipAddress != null)
            return $"(PBRemoting,{ipAddress},InstallPBMenu,{filename},{fileSize})";

        return string.Empty;
    }

    public string GetPbDeleteInstallerMessage(IPAddress ipAddress, string filename)
    {
        if (ipAddress != null)
            return $"(PBRemoting,{ipAddress},DeletePBInstaller,{filename})";

        return string.Empty;
    }

    /// <summary>
    /// Produces the same command text as GetSetPbVersionMessage for the same arguments.
    /// </summary>
    public string GetPbSetVersionMessage(IPAddress ipAddress, string filename)
    {
        if (ipAddress != null)
            return $"(PBRemoting,{ipAddress},SetPandorasBoxVersion,{filename})";

        return string.Empty;
    }

    /// <summary>
    /// From here on, each per-device command carries just the address and a command name, and
    /// returns string.Empty for a null address.
    /// </summary>
    public string GetPbShutDownMessage(IPAddress ipAddress)
    {
        if (ipAddress != null)
            return $"(PBRemoting,{ipAddress},PBShutDown)";

        return string.Empty;
    }

    public string GetPbRebootMessage(IPAddress ipAddress)
    {
        if (ipAddress != null)
            return $"(PBRemoting,{ipAddress},PBReboot)";

        return string.Empty;
    }

    public string GetPbSleepMessage(IPAddress ipAddress)
    {
        if (ipAddress != null)
            return $"(PBRemoting,{ipAddress},PBSleep)";

        return string.Empty;
    }

    public string GetPbWakeOnLanMessage(IPAddress ipAddress)
    {
        if (ipAddress != null)
            return $"(PBRemoting,{ipAddress},WakeOnLAN)";

        return string.Empty;
    }

    public string GetPbResetMenuMessage(IPAddress ipAddress)
    {
        if (ipAddress != null)
            return $"(PBRemoting,{ipAddress},PBResetMenu)";

        return string.Empty;
    }

    public string GetPbResetVncServerMessage(IPAddress ipAddress)
    {
        if (ipAddress != null)
            return $"(PBRemoting,{ipAddress},PBResetVNCServer)";

        return string.Empty;
    }

    public string GetPbResetFtpServerMessage(IPAddress ipAddress)
    {
        if (ipAddress != null)
            return $"(PBRemoting,{ipAddress},PBResetFTPServer)";

        return string.Empty;
    }

    public string GetPbStartFtpServerMessage(IPAddress ipAddress)
    {
        if (ipAddress != null)
            return $"(PBRemoting,{ipAddress},PBStartFTPServer)";

        return string.Empty;
    }

    public string GetPbStopFtpServerMessage(IPAddress ipAddress)
    {
        if (ipAddress != null)
            return $"(PBRemoting,{ipAddress},PBStopFTPServer)";

        return string.Empty;
    }

    /// <summary>
    /// The command token is the literal key-combination text. It contains + characters but no
    /// comma, so it stays one field.
    /// </summary>
    public string GetPbStartTaskManagerMessage(IPAddress ipAddress)
    {
        if (ipAddress != null)
            return $"(PBRemoting,{ipAddress},CTRL+ALT+DEL)";

        return string.Empty;
    }

    public string GetStartWidgetDesignerMessage(IPAddress ipAddress)
    {
        if (ipAddress != null)
            return $"(PBRemoting,{ipAddress},StartWidgetDesigner)";

        return string.Empty;
    }

    public string GetCloseWidgetDesignerMessage(IPAddress ipAddress)
    {
        if (ipAddress != null)
            return $"(PBRemoting,{ipAddress},CloseWidgetDesigner)";

        return string.Empty;
    }

    public string GetPbStartMasterMessage(IPAddress ipAddress)
    {
        if (ipAddress != null)
            return $"(PBRemoting,{ipAddress},PBStartMaster)";

        return string.Empty;
    }

    public string GetPbStartMessage(IPAddress ipAddress)
    {
        if (ipAddress != null)
            return $"(PBRemoting,{ipAddress},PBStart)";

        return string.Empty;
    }

    public string GetPbStartClientMessage(IPAddress ipAddress)
    {
        if (ipAddress != null)
            return $"(PBRemoting,{ipAddress},PBStartClient)";

        return string.Empty;
    }

    public string GetPbCloseMessage(IPAddress ipAddress)
    {
        if (ipAddress != null)
            return $"(PBRemoting,{ipAddress},PBClose)";

        return string.Empty;
    }

    public string GetPbClientCloseMessage(IPAddress ipAddress)
    {
        if (ipAddress != null)
            return $"(PBRemoting,{ipAddress},PBCloseClient)";

        return string.Empty;
    }

    public string GetEnterFullScreenMessage(IPAddress ipAddress)
    {
        if (ipAddress != null)
            return $"(PBRemoting,{ipAddress},EnterFullscreen)";

        return string.Empty;
    }

    public string GetLeaveFullScreenMessage(IPAddress ipAddress)
    {
        if (ipAddress != null)
            return $"(PBRemoting,{ipAddress},LeaveFullscreen)";

        return string.Empty;
    }

    /// <summary>
    /// Has no address field and no guard, so it always returns the same text.
    /// </summary>
    public string GetStatusRequestMessage()
    {
        return "(PBRemoting,StatusRequest)";
    }

    /// <summary>
    /// Takes the address as a string and builds only the prefix and that address, with no command
    /// field. Only null is refused, so an empty string gives (PBRemoting,).
    /// </summary>
    public string GetPbMessage(string ipAddress)
    {
        if (ipAddress != null)
            return $"(PBRemoting,{ipAddress})";
        return string.Empty;
    }
    
    /// <summary>
    /// Checked with IsNullOrEmpty, so an empty zone string also yields string.Empty; the time
    /// builder below does the same.
    /// </summary>
    public string GetPbSetTimeZoneAllMessage(string timeZoneStr)
    {
        if (!string.IsNullOrEmpty(timeZoneStr))
            return $"(PBRemoting,PBSetTimezoneAll,{timeZoneStr})";

        return string.Empty;
    }

    public string GetPbSetTimeAllMessage(string timeString)
    {
        if (!string.IsNullOrEmpty(timeString))
            return $"(PBRemoting,PBSetTimeAll,{timeString})";

        return string.Empty;
    }

    /// <summary>
    /// Uses the same command name as GetPbWakeOnLanMessage and differs from it only in lacking the
    /// address field. The other All builders use names ending in All.
    /// </summary>
    public string GetPbWakeOnLanAllMessage()
    {
        return "(PBRemoting,WakeOnLAN)";
    }

    public string GetPbShutDownAllMessage()
    {
        return "(PBRemoting,PBShutDownAll)";
    }

    public string GetPbRebootAllMessage()
    {
        return "(PBRemoting,PBRebootAll)";
    }

    public string GetPbSleepAllMessage()
    {
        return "(PBRemoting,PBSleepAll)";
    }

    public string GetPbResetMenuAllMessage()
    {
        return "(PBRemoting,PBResetMenuAll)";
    }

    public string GetPbStartMasterAllMessage()
    {
        return "(PBRemoting,PBStartMasterAll)";
    }

    public string GetPbStartClientAllMessage()
    {
        return "(PBRemoting,PBStartClientAll)";
    }

    /// <summary>
    /// PBCloseAll and the next builder's PBCloseAllClients are distinct commands. These fixed texts
    /// take no arguments and have no failure case.
    /// </summary>
    public string GetPbCloseAllMessage()
    {
        return "(PBRemoting,PBCloseAll)";
    }

    public string GetPbCloseAllClientsMessage()
    {
        return "(PBRemoting,PBCloseAllClients)";
    }
}
