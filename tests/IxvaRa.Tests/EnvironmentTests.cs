using IxvaRa.Infrastructure.Environment;
using IxvaRa.Infrastructure.Process;

namespace IxvaRa.Tests;

public class EnvironmentTests
{
    [Fact]
    public async Task ValidateAsync_OnLinux_BlocksInstallAndFindsStubWinget()
    {
        var status = await new EnvironmentValidationService().ValidateAsync();

        Assert.False(status.CanInstall);
        Assert.Contains("Windows 10 ou Windows 11", status.FailedRequirements);
        Assert.Contains("Windows 10 ou Windows 11", status.Message);
        Assert.True(status.HasWinget);
        Assert.True(status.HasAppInstaller);
    }

    [Fact]
    public async Task ProcessRunner_KillsAndReportsAProcessPastItsTimeout()
    {
        var result = await new ProcessRunner().RunAsync("sleep", ["30"], TimeSpan.FromMilliseconds(200));

        Assert.True(result.TimedOut);
    }
}
