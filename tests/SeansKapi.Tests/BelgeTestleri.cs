/*
 * Tests the HTML documents made by BelgeUretici: a membership contract, a payment receipt and an
 * instructor payout statement. Data is built with the Studyo helper, each document is written into
 * a temporary folder, and the text is searched for exact table cells and phrases. The last test
 * covers SessionRules.WhatsAppLink. Each test class instance gets its own Studyo and folder, and
 * Dispose releases both.
 */
using System.Globalization;
using CY.Belge;
using CY.Veri;
using Xunit;
using static SeansKapi.Tests.Studyo;

namespace SeansKapi.Tests;

public sealed class BelgeTestleri : IDisposable
{
    readonly Studyo s = new();
    readonly string klasor = Path.Combine(Path.GetTempPath(), "skb-" + Guid.NewGuid().ToString("N"));
    Uygulama App => s.App;
    public void Dispose() { s.Dispose(); if (Directory.Exists(klasor)) Directory.Delete(klasor, true); }

    /// <summary>
    /// Turns Gun's yyyy-MM-dd date for a day offset into the dd.MM.yyyy form that the documents
    /// print.
    /// </summary>
    static string T(int gun) => DateTime.ParseExact(Gun(gun), "yyyy-MM-dd", CultureInfo.InvariantCulture).ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);

    /// <summary>Kayıt formundaki gibi: kaydı bulur, belgeyi üretir, HTML'i okur.</summary>
    string Belge(string kod, string tablo, long id) => File.ReadAllText(BelgeUretici.Uret(App, kod, App.Bul(tablo, id)!, klasor));

    /// <summary>
    /// Lists the codes of the documents that BelgeUretici offers for a record, as the form would
    /// show them.
    /// </summary>
    List<string> Uygun(string tablo, long id) => BelgeUretici.Uygunlar(App, tablo, App.Bul(tablo, id)!).Select(b => b.Kod).ToList();

    [Fact]
    public void Sozlesme_PaketTarihKurallarPlan()
    {
        // The global 24-hour cancel window and the 50% late-cancel rate reappear in the contract
        // text checked below.
        App.AyarYaz("iptal_suresi_saat", "24");
        App.AyarYaz("gec_iptal_kredi_orani", "50");
        // This lesson type has its own 6-hour window, so the contract must list it as an
        // exception.
        s.DersTipi(new Kayit { ["ad"] = "Hamile Pilates", ["iptal_suresi_saat"] = 6 });
        var uye = s.Uye(new Kayit { ["ad_soyad"] = "Ayşe Kaya", ["telefon"] = "05551234567" });
        // An instalment sale with a 2,000 down payment and 2 instalments, the first due on day 30.
        var satis = s.Sat(uye, s.Paket(new Kayit { ["ad"] = "Sekiz Ders" }), new Kayit
        { ["odeme_sekli"] = "taksit", ["pesinat"] = 2000, ["taksit_sayisi"] = 2, ["ilk_taksit_tarihi"] = Gun(30) });
        var u = s.Uyelik(uye).Id;
        Assert.Equal(["sozlesme"], Uygun("uyelik", u));

        var h = Belge("sozlesme", "uyelik", u);
        Assert.Contains("<h1>Üyelik sözleşmesi</h1>", h);
        Assert.Contains("<td>Sekiz Ders</td>", h);
        Assert.Contains("<td>0555 123 45 67</td>", h);
        // The membership is expected to start today and last 60 days counting both ends, so it
        // ends on day 59.
        Assert.Contains($"<td>{T(0)} – {T(59)} (60 gün)</td>", h);
        Assert.Contains("<td>8 seans</td>", h);
        Assert.Contains("en az <b>24 saat</b> önce", h);
        Assert.Contains("farklı süreli dersler: Hamile Pilates: 6 saat", h);
        Assert.Contains("<b>1</b> ücretsiz geç iptal", h);
        Assert.Contains("seansın <b>%50</b>'i yanar", h);
        Assert.Contains("<b>14 gün / 1 kez</b>", h);
        // The down payment row shows as fully paid, while the 3,000 first instalment row still has
        // 0,00 paid.
        Assert.Contains("<td>Peşinat</td><td>" + T(0) + "</td><td class=\"sag\">2.000,00 ₺</td><td class=\"sag\">2.000,00 ₺</td>", h);
        Assert.Contains("<td>1. taksit</td><td>" + T(30) + "</td><td class=\"sag\">3.000,00 ₺</td><td class=\"sag\">0,00 ₺</td>", h);
        // 1.333,33 matches 20% VAT contained in a total of 8,000 (8,000 × 20 / 120).
        Assert.Contains("<th>KDV</th><td>1.333,33 ₺</td>", h);

        // İptal edilen satışın üyeliğine sözleşme önerilmez
        s.Kaydet("satis", new Kayit { ["durum"] = "iptal" }, satis);
        Assert.Empty(Uygun("uyelik", u));
    }

    [Fact]
    public void Makbuz_TutarYaziylaOdenmeyeneYok()
    {
        var uye = s.Uye(new Kayit { ["ad_soyad"] = "Ali **Veli** <A&B>" });
        // A price of 2,500.50 with a 1,250.50 down payment and 1 instalment leaves 1,250.00 on the
        // plan, as checked at the receipt.
        var satis = s.Sat(uye, s.Paket(new Kayit { ["fiyat"] = 2500.50m }), new Kayit
        { ["odeme_sekli"] = "taksit", ["pesinat"] = 1250.50m, ["taksit_sayisi"] = 1, ["ilk_taksit_tarihi"] = Gun(30) });
        // Sorting by taksit_no puts first the row that the test treats as the paid down payment.
        var plan = App.Listele("tahsilat", new Kosul { ["satis_id"] = satis }, "taksit_no ASC");
        // Only the paid row offers a receipt; the unpaid instalment offers none.
        Assert.Equal(["makbuz"], Uygun("tahsilat", plan[0].Id));
        Assert.Empty(Uygun("tahsilat", plan[1].Id));

        var h = Belge("makbuz", "tahsilat", plan[0].Id);
        Assert.Contains("<td><b>1.250,50 ₺</b></td>", h);
        // The amount must also be spelled out in Turkish words, lira and kuruş separately.
        Assert.Contains("<td>Bin iki yüz elli Türk lirası elli kuruş</td>", h);
        Assert.Contains("<th>Ödeme planında kalan</th><td>1.250,00 ₺</td>", h);
        // Kullanıcı metni kaçırılır: yıldızlar kalın olmaz, HTML işaretleri metin kalır
        Assert.Contains("Ali **Veli** &lt;A&amp;B&gt;", h);
        Assert.DoesNotContain("<b>Veli</b>", h);
    }

    [Fact]
    public void HakedisDokumu_SeanslarStopajNet()
    {
        // Only the room is used from the returned pair.
        var (salon, _) = s.Salon(2);
        var tip = s.DersTipi(new Kayit { ["ad"] = "Sabah Reformer" }); // sabit 900
        var eg = s.Egitmen(); // serbest meslek, %20 stopaj
        var uye = s.Uye();
        // The package is sold ten days back so that it covers the sessions on days -2 and -1.
        s.Sat(uye, s.Paket(), new Kayit { ["tarih"] = Gun(-10) });
        foreach (var g in new[] { -2, -1 })
        {
            var seans = s.Seans(tip, salon, eg, Gun(g));
            // Each session's attendance is closed with the one member marked as attended.
            SessionRules.YoklamaTamamla(App, seans, new() { [s.Rez(seans, uye)] = "katildi" }, []);
        }
        // One payout record is expected for this instructor over days -2 to 0.
        Assert.Equal(1, SessionRules.HakedisOlustur(App, Gun(-2), Gun(0), eg));
        var hk = App.Listele("egitmen_hakedis", new Kosul { ["egitmen_id"] = eg }).Single().Id;
        // The 200 extra payment becomes the "Prim / ek ödeme" row.
        s.Kaydet("egitmen_hakedis", new Kayit { ["ek_odeme"] = 200 }, hk);

        var h = Belge("hakedis-dokumu", "egitmen_hakedis", hk);
        // Worked numbers: 2 sessions × 900 = 1,800 in fees, plus 200 gives 2,000 gross, 20%
        // withholding is 400, leaving 1,600 net.
        Assert.Contains($"<td>{T(-2)} 07:00</td><td>Sabah Reformer</td><td class=\"sag\">1</td><td>Sabit 900,00 ₺</td><td class=\"sag\">900,00 ₺</td>", h);
        Assert.Contains($"<td>{T(-1)} 07:00</td>", h);
        Assert.Contains("<th>Ders ücretleri (2 seans)</th><td>1.800,00 ₺</td>", h);
        Assert.Contains("<th>Prim / ek ödeme</th><td>200,00 ₺</td>", h);
        Assert.Contains("<th>Brüt</th><td>2.000,00 ₺</td>", h);
        Assert.Contains("<th>Stopaj (%20)</th><td>-400,00 ₺</td>", h);
        Assert.Contains("<th>Net ödenecek</th><td>1.600,00 ₺</td>", h);
    }

    [Fact]
    public void WhatsAppLink_CepNumarasiVeKullanilamayan()
    {
        const string mesaj = "Merhaba Ayşe, paketiniz bitiyor & yenileyin?";
        // Four spellings of the same mobile number must all become 905551234567. Spaces, commas,
        // "&" and "?" in the message are percent-encoded.
        foreach (var tel in new[] { "0555 123 45 67", "+90 (555) 123-45-67", "5551234567", "0090 555 1234567" })
            Assert.Equal("https://wa.me/905551234567?text=Merhaba%20Ay%C5%9Fe%2C%20paketiniz%20bitiyor%20%26%20yenileyin%3F", SessionRules.WhatsAppLink(tel, mesaj));
        // Null, blank, a landline, a too-short number and a number with an extra digit must all
        // give an empty string.
        foreach (var tel in new[] { null, "", "  ", "0212 555 11 22", "555 12", "05551234567 8" })
            Assert.Equal("", SessionRules.WhatsAppLink(tel, mesaj));
    }
}
