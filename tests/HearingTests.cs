/*
 * Loads the plugin once for the class. Each test then builds one door between two areas, with a
 * player on one side and sleepers at 20 m and 40 m on the other. The tests check that a shot
 * through a closed door wakes nobody, that a shot through an opening door wakes only the nearer
 * sleeper, and that a hit wakes it only after a delay.
 */
using OpeningDoorHearing;
using Xunit;

public class HearingTests
{
    static HearingTests() => new Plugin().Load();

    private static (LG_Door, PlayerAgent, EnemyAgent, EnemyAgent) Level()
    {
        var door = new LG_Door { m_linksFrom = new LG_Area(), m_linksTo = new LG_Area() };
        return (door, new PlayerAgent { Area = door.m_linksFrom }, new EnemyAgent(door.m_linksTo, 20), new EnemyAgent(door.m_linksTo, 40));
    }

    [Fact]
    public void ShotAcrossOpeningDoorWakesSleepersInRange()
    {
        var (door, player, near, far) = Level();
        door.OnSyncDoorStatusChange(eDoorStatus.Closed);
        player.Noise = Agent.NoiseType.Shoot;
        Assert.True(near.IsHibernating);
        door.OnSyncDoorStatusChange(eDoorStatus.Opening);
        player.Noise = Agent.NoiseType.Shoot;
        Assert.False(near.IsHibernating);
        Assert.True(far.IsHibernating);
    }

    [Fact]
    public async Task HitAcrossOpeningDoorWakesSleepersAfterDelay()
    {
        var (door, player, near, far) = Level();
        door.OnSyncDoorStatusChange(eDoorStatus.Opening);
        far.BulletDamage(10, player);
        // The delayed wake has not run yet.
        Assert.True(near.IsHibernating);
        // This assumes the configured HitDelay is under one second.
        await Task.Delay(1000);
        Assert.False(near.IsHibernating);
    }
}
