namespace PlayerTests
{
    public class StartTests
    {
        [Fact]
        public void UnlistedWithoutDatabaseShowsTheConnectionId()
        {
            using (var player = new Player("http://localhost:9"))
            {
                player.WaitFor("lbl: Your connection ID is " + player.Id + ". Please add this to your ValnoNor account.");
            }
        }
    }
}
