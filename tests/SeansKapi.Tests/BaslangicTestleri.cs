/*
 * Checks program start-up in two ways. The first test creates a throwaway database file, runs
 * first setup, closes and reopens it to confirm the settings and users were kept, then checks
 * login and role permissions. The second test runs the program with "--test", captures the console
 * and reads its last line.
 */
using CY.Arayuz;
using CY.Veri;
using Xunit;

namespace SeansKapi.Tests;

/// <summary>Programın başlangıcı: veritabanı, ilk kurulum, giriş ve "--test" çalıştırması.</summary>
public class BaslangicTestleri
{
    [Fact]
    public void IlkKurulumdanSonraVeritabaniKalirVeGirisRoleGoreIzinVerir()
    {
        // A fresh GUID in the file name gives each run its own database, and the finally block
        // deletes the file even when an assert fails.
        var dosya = Path.Combine(Path.GetTempPath(), "sk-" + Guid.NewGuid().ToString("N") + ".db");
        try
        {
            // This first instance is disposed at the end of the block, before the reopen, so the
            // second Ac can only see what reached the file.
            using (var app = Uygulama.Ac(dosya, new SeansKapiSektoru()))
            {
                Assert.True(app.IlkAcilis);
                // An empty company name must be rejected with Hata. The next line then shows that
                // first setup still succeeds afterwards.
                Assert.Throws<Hata>(() => Kurulum.IlkKurulum(app, "", "Yönetici", "y@t.local", "Parola1", demo: false));
                Kurulum.IlkKurulum(app, "Denge Stüdyo", "Yönetici", "y@t.local", "Parola1", demo: false);
                app.KullaniciOlustur("Elif", "elif@t.local", "Parola2", "resepsiyon");
            }
            using var yeniden = Uygulama.Ac(dosya, new SeansKapiSektoru());
            Assert.False(yeniden.IlkAcilis);
            Assert.Equal("Denge Stüdyo", yeniden.Ayar("firma_adi"));
            // A wrong password must return false and leave no role on the session.
            Assert.False(yeniden.Giris("elif@t.local", "yanlis"));
            Assert.Null(yeniden.Kimlik.Rol);
            // An upper-case e-mail is expected to match the address stored in lower case.
            Assert.True(yeniden.Giris("ELIF@t.local", "Parola2"));
            // The resepsiyon role is expected to be allowed to write satis but not to read olcum,
            // and SessionRules.Yetkili must be false for it.
            Assert.Equal((true, false, false), (yeniden.Kimlik.Izin("satis", "yaz"), yeniden.Kimlik.Izin("olcum", "oku"), SessionRules.Yetkili(yeniden)));
        }
        finally { File.Delete(dosya); }
    }

    [Fact]
    public void TestArgumaniYerlesikTestleriCalistirirVeSonucSatiriniYazar()
    {
        // Console output is swapped for a StringWriter and restored in finally, so a failure
        // cannot leave later tests writing into it.
        var eski = Console.Out;
        var cikti = new StringWriter();
        Console.SetOut(cikti);
        int kod;
        try { kod = Baslat.Calistir(sektorAna: new SeansKapiSektoru(), arguman: ["--test"]); }
        finally { Console.SetOut(eski); }
        Assert.Equal(0, kod);
        // Trimming first drops the trailing newline, so the last element of the split is the
        // summary line.
        Assert.Equal("5 passed, 0 failed", cikti.ToString().Trim().Split('\n')[^1].Trim());
    }
}
