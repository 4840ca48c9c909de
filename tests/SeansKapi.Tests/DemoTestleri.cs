/*
 * Builds a fresh database in a temporary file, runs first-run setup with demo data inside one
 * transaction, and then checks the seeded studio through raw COUNT queries and the session list.
 * The checks pin exact counts for fixed reference data and a range for members. For each business
 * state they require only that at least one row exists. The seed can therefore change row by row
 * and still pass, as long as every state it shows still appears.
 */
using CY.Arayuz;
using CY.Veri;
using Xunit;

namespace SeansKapi.Tests;

/// <summary>Demo verisi, ilk açılışta programın yaptığı gibi yüklenir ve anlattığı stüdyo verisinden okunur.</summary>
public class DemoTestleri
{
    [Fact]
    public void DemoIlkAcilistaKurallarlaYuklenir()
    {
        var dosya = Path.Combine(Path.GetTempPath(), "sk-" + Guid.NewGuid().ToString("N") + ".db");
        var sektor = new SeansKapiSektoru();
        try
        {
            // Declared with using inside the try block, so the app is disposed when that block
            // ends, before finally deletes the database file.
            using var app = Uygulama.Ac(dosya, sektor);
            app.Db.Islem(() => Kurulum.IlkKurulum(app, sektor.DemoFirmaAdi, "Yönetici", "yonetici@demo.test", "Parola1", demo: true));
            long Say(string sql) => app.Db.DegerTam(sql);
            string bugun = TurkishFormat.Bugun();

            Assert.Equal(sektor.DemoFirmaAdi, app.Ayar("firma_adi"));
            Assert.Equal((3L, 10L, 1L, 7L, 4L), (Say("SELECT COUNT(*) FROM `salon_alan`"), Say("SELECT COUNT(*) FROM `alet` WHERE `tur` = 'reformer'"),
                Say("SELECT COUNT(*) FROM `alet` WHERE `tur` = 'reformer' AND `durum` = 'arizali'"), Say("SELECT COUNT(*) FROM `ders_tipi`"), Say("SELECT COUNT(*) FROM `egitmen`")));
            Assert.InRange(Say("SELECT COUNT(*) FROM `uye`"), 25, 40);

            var seanslar = app.Listele("ders_seans", new Kosul());
            // The week starts of all sessions must give exactly five distinct weeks.
            Assert.Equal(5, seanslar.Select(s => SessionRules.HaftaBasi(s.Metin("tarih"))).Distinct().Count());
            // Ordinal string comparison orders these dates correctly only because they are stored
            // as yyyy-MM-dd text.
            var gecmis = seanslar.Where(s => string.CompareOrdinal(s.Metin("tarih"), bugun) < 0 && s.Metin("durum") != "iptal").ToList();
            // At most one past, non-cancelled session may lack completed attendance.
            Assert.True(gecmis.Count(s => s.Metin("durum") == "yapildi" && s.Bool("yoklama_tamam")) >= gecmis.Count - 1);
            Assert.True(Say("SELECT COUNT(*) FROM `rezervasyon` WHERE `durum` = 'katildi'") > 0);
            Assert.True(Say("SELECT COUNT(*) FROM `rezervasyon` WHERE `durum` = 'bekleme'") > 0);
            Assert.Equal(1L, Say("SELECT COUNT(*) FROM `ders_seans` s JOIN `ders_tipi` t ON t.`id` = s.`ders_tipi_id` WHERE s.`durum` = 'iptal' AND t.`kategori` = 'grup_mat'"));
            // A cancelled session must leave no reservation still booked or waiting.
            Assert.Equal(0L, Say("SELECT COUNT(*) FROM `rezervasyon` r JOIN `ders_seans` s ON s.`id` = r.`ders_seans_id` WHERE s.`durum` = 'iptal' AND r.`durum` IN ('rezerve', 'bekleme')"));

            Assert.True(Say("SELECT COUNT(*) FROM `dondurma` WHERE `durum` = 'onaylandi'") > 0 && Say("SELECT COUNT(*) FROM `dondurma` WHERE `durum` = 'talep'") > 0);
            Assert.True(Say("SELECT COUNT(*) FROM `olcum` WHERE `saglik_notu` IS NOT NULL") > 0 && Say("SELECT COUNT(*) FROM `uye` WHERE `saglik_uyarisi` = 1") > 0);
            Assert.True(Say("SELECT COUNT(*) FROM `egitmen_hakedis` WHERE `durum` = 'odendi'") > 0 && Say("SELECT COUNT(*) FROM `egitmen_hakedis` WHERE `durum` = 'onaylandi'") > 0);
            Assert.True(Say("SELECT COUNT(*) FROM `tahsilat` WHERE `durum` = 'odendi'") > 0 && Say("SELECT COUNT(*) FROM `tahsilat` WHERE `durum` IN ('planlandi', 'gecikti', 'kismi')") > 0);
            Assert.Equal(0L, Say("SELECT COUNT(*) FROM `uyelik` WHERE `kalan_seans` < 0"));
        }
        finally { File.Delete(dosya); }
    }
}
