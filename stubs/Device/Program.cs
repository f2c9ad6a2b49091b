// Cihaz yerine geçen konsol programı: uygulamayı başlatır, standart girişten komut okur
// (tap, type, pick, select, check, slide, back, go, quit) ve her komuttan sonra sayfayı çizer.
namespace Dalvozo.Stubs.Device
{
    public static class Program
    {
        public static void Main()
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DALVOZO_API")))
                Environment.SetEnvironmentVariable("DALVOZO_API", "http://127.0.0.1:5080");

            var cihaz = new Cihaz();
            Console.Write(cihaz.Ciz());
            string? satir;
            while ((satir = Console.ReadLine()) != null && satir.Trim() != "quit")
            {
                if (satir.Trim().Length == 0)
                    continue;
                Console.WriteLine("> " + satir.Trim());
                Console.Write(cihaz.Komut(satir));
            }
        }
    }
}
