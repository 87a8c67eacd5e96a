using UnityEngine;
using Xunit;

public class UnitTests
{
    [Fact]
    public void AHitLosesWhatTheArmourRuleSays()
    {
        var gm = Play.Game();
        var marine = gm.Soldiers[0];
        // NORMAL armour, no armour points: a LIGHT hit keeps three quarters.
        marine.subPv(10, Damage.Type.LIGHT);
        Assert.Equal(92.5f, marine.CurrentPv);
    }
}
