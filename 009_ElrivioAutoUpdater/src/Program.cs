namespace Elrivio.AutoUpdater { static class Program { static void Main(string[] args) { } } }
