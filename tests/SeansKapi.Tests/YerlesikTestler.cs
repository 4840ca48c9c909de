/*
 * Runs the sector's built-in scenarios by name through the platform runner, each on a fresh
 * database.
 */
using CY.Arayuz;
using Xunit;

namespace SeansKapi.Tests;

/// <summary>Modülün yerleşik testleri platformun test çalıştırıcısıyla, her biri yeni bir veritabanında.</summary>
public class YerlesikTestler
{
    /// <summary>
    /// Each name must match a built-in test title exactly.
    /// </summary>
    public static TheoryData<string> Adlar => new(
    [
        "Kapasite çalışır alet sayısından hesaplanır; arızada üye boş alete taşınır, yer yoksa krediyle bekleme listesine alınır",
        "Dolu seansta bekleme listesi; iptalde kredi iade edilir ve sıradaki üye otomatik rezerve olur",
        "Geç iptal: aylık ücretsiz hak bir kez iade eder, sonraki geç iptalde kredi yanar",
        "Seviye ve hamilelik ön koşulu; dondurma hakkı aşılamaz",
        "Satış onayında paket ve taksit planı oluşur; deneme dersi bir kez satılır; eğitmen ücreti ve stopaj doğru",
    ]);

    [Theory, MemberData(nameof(Adlar))]
    public void Gecer(string ad)
    {
        // Checking the name first makes a renamed scenario fail clearly instead of running
        // nothing.
        Assert.Contains(ad, Kurulum.TestAdlari(new SeansKapiSektoru()));
        Kurulum.TestCalistir(new SeansKapiSektoru(), ad);
    }
}
