/*
 * Checks the first screen the host shows when it cannot confirm its listing: no database service,
 * a refused password, or no network. Up to eight test threads run at once.
 */
[assembly: CollectionBehavior(MaxParallelThreads = 8)]

namespace PlayerTests
{
    public class StartTests
    {
        [Fact]
        public void UnlistedWithoutDatabaseShowsTheConnectionId()
        {
            using (var player = new Player())
            {
                // Nothing is expected to answer on localhost port 9, so the ID can't be looked up.
                player.Start("http://localhost:9/");
                player.WaitFor("lbl: Your connection ID is " + player.Id + ". Please add this to your ValnoNor account.");
            }
        }

        [Fact]
        public void ListedWithAPasswordTheServiceRefusesShowsTheConnectionId()
        {
            using (var player = new Player())
            {
                Database.AddPlayer(player.Id);
                player.Start(password: "not the service's");
                player.WaitFor("lbl: Your connection ID is " + player.Id);
            }
        }

        [Fact]
        public void WithoutNetworkSaysSo()
        {
            using (var player = new Player())
            {
                player.Start(network: false);
                player.WaitFor("lbl: No internet at the moment.");
            }
        }
    }
}
