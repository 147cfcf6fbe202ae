/*
 * Checks that ResX accessors put their arguments into job and exception texts taken from their own
 * resource set.
 */
using Xunit;

namespace CALBEREL.Atlas.Telephony.Tests
{
    public class ResourceTests
    {
        [Fact]
        public void ResXTextsComeFormattedFromTheirOwnSet()
        {
            Assert.Equal("Start PBX PBX-1", ResX.Ids_Job_PBXStart("PBX-1"));
            Assert.Equal("PBX PBX-1 could not be started: down", ResX.Ids_Ex_PBXStartObj("PBX-1", "down").ToString());
        }
    }
}
