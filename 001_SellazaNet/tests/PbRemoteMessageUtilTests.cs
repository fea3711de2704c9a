/*
 * Checks the exact text PbRemoteMessageUtil builds for each kind of command, including the empty
 * string it returns for a null address or an empty time zone.
 */
using System.Net;
using Sellaza.Core.Models;
using Sellaza.Net.Util;

namespace Sellaza.Net.Tests;

public class PbRemoteMessageUtilTests
{
    private readonly PbRemoteMessageUtil _util = new PbRemoteMessageUtil();
    private readonly IPAddress _remote = IPAddress.Parse("10.0.0.5");
    private readonly IPAddress _local = IPAddress.Parse("10.0.0.1");

    [Fact]
    public void BuildsEachShapeOfMessage()
    {
        Assert.Equal("(PBRemoting,10.0.0.5,PBStart)", _util.GetPbStartMessage(_remote));
        Assert.Equal(string.Empty, _util.GetPbStartMessage(null!));
        // The expected text gives the install request's layout, with the app as its enum name and
        // the bools as True and False.
        Assert.Equal(
            "(PBRemoting,10.0.0.5,PbAppInstallRequest,10.0.0.1,51000,pb.msi,42,False,True,InstallWD,1,0,False)",
            _util.GetPbAppInstallRequestMessage(_remote, _local, "pb.msi", 42, isSelect: true, app: PbApplications.InstallWD));
        // Versions in one list are joined with a bar.
        Assert.Equal("(PBRemoting,10.0.0.5,PBInstalledVersionsReply,10.0.0.1,7.1|7.2,6.0)",
            _util.GetPbInstalledVersionsReplyMessage(_remote, _local, new[] { "7.1", "7.2" }, new[] { "6.0" }));
        Assert.Equal(string.Empty, _util.GetPbSetTimeZoneAllMessage(""));
        Assert.Equal("(PBRemoting,PBShutDownAll)", _util.GetPbShutDownAllMessage());
    }
}
