// CY platformunun yerine geçen parça (stand-in): programın WPF'siz başlangıç işleri — ilk kurulum ve yerleşik testler.
using System.IO;
using CY.Veri;

namespace CY.Arayuz;

public static class Kurulum
{
    /// <summary>İlk açılış: yöneticiyi ve stüdyo adını kaydeder, oturumu açar; istenirse sektörün demosunu yükler.</summary>
    public static void IlkKurulum(Uygulama app, string firmaAdi, string adSoyad, string eposta, string parola, bool demo)
    {
        if (string.IsNullOrWhiteSpace(firmaAdi) || string.IsNullOrWhiteSpace(adSoyad) || string.IsNullOrWhiteSpace(eposta) || parola.Length < 6)
            throw new Hata("Stüdyo adı, ad soyad, e-posta ve en az 6 karakterlik parola gerekli.");
        app.KullaniciOlustur(adSoyad, eposta, parola, "yonetici");
        app.Giris(eposta, parola);
        app.AyarYaz("firma_adi", firmaAdi);
        if (demo) app.Davranis.DemoVeri?.Invoke(app);
    }

    /// <summary>Sektörün kayıtlı yerleşik testlerinin adları.</summary>
    public static IReadOnlyList<string> TestAdlari(ArayuzSektoru sektor)
    {
        var d = new Davranis();
        sektor.Davranislar(d);
        return d.Testler.Keys.ToList();
    }

    /// <summary>Bir yerleşik testi yeni bir veritabanında, yönetici oturumuyla çalıştırır; başarısızsa istisna fırlatır.</summary>
    public static void TestCalistir(ArayuzSektoru sektor, string ad)
    {
        var dosya = Path.Combine(Path.GetTempPath(), "cy-test-" + Guid.NewGuid().ToString("N") + ".db");
        try
        {
            using var app = Uygulama.Ac(dosya, sektor);
            app.KullaniciOlustur("Test Yöneticisi", "yonetici@test.local", "Test1234", "yonetici");
            app.Giris("yonetici@test.local", "Test1234");
            app.AyarYaz("firma_adi", "Test Stüdyosu");
            app.Davranis.Testler[ad](app);
        }
        finally { File.Delete(dosya); }
    }

    /// <summary>`--test`: bütün yerleşik testleri çalıştırır, her sonucu ve "N passed, N failed" satırını yazar.</summary>
    public static int TestleriCalistir(ArayuzSektoru sektor, TextWriter cikti)
    {
        int gecen = 0, kalan = 0;
        foreach (var ad in TestAdlari(sektor))
        {
            try { TestCalistir(sektor, ad); gecen++; cikti.WriteLine("PASS  " + ad); }
            catch (Exception e) { kalan++; cikti.WriteLine("FAIL  " + ad + ": " + e.Message); }
        }
        cikti.WriteLine(gecen + " passed, " + kalan + " failed");
        return kalan == 0 ? 0 : 1;
    }
}
