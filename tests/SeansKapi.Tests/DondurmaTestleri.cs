/*
 * Tests membership freezes and body measurements. Each test gets its own Studyo fixture, which
 * xUnit creates per test and disposes afterwards. Members, packages and sessions are built through
 * Studyo helpers, and rows are read back with Bul. Dondur inserts a freeze row by day offsets, and
 * Red asserts that an action throws Hata with a message containing a keyword.
 */
using CY.Veri;
using Xunit;
using static SeansKapi.Tests.Studyo;

namespace SeansKapi.Tests;

public sealed class DondurmaTestleri : IDisposable
{
    readonly Studyo s = new();
    public void Dispose() => s.Dispose();

    /// <summary>
    /// Days are offsets from today via Gun; unless told otherwise a freeze is approved and has
    /// limit_disi set to 0.
    /// </summary>
    long Dondur(long uyelik, int bas, int bit, string durum = "onaylandi", int limitDisi = 0) => s.Kaydet("dondurma", new Kayit
    { ["uyelik_id"] = uyelik, ["baslangic_tarihi"] = Gun(bas), ["bitis_tarihi"] = Gun(bit), ["durum"] = durum, ["limit_disi"] = limitDisi });

    static void Red(string kelime, Action is_) => Assert.Contains(kelime, Assert.Throws<Hata>(is_).Message);

    [Fact]
    public void TalepBirSeyDegistirmez_OnayBitisiUzatirRezervasyonuIadeEder_SilmeGeriAlir()
    {
        var (salon, _) = s.Salon(2);
        var uye = s.PaketliUye(s.Paket());
        var seans = s.Seans(s.DersTipi(), salon, s.Egitmen(), Gun(5));
        var rez = s.Rez(seans, uye);
        var u = s.Uyelik(uye);
        var d = Dondur(u.Id, 3, 12, "talep");
        // Both ends count, so days 3 through 12 give 10 days.
        Assert.Equal(10, s.App.Bul("dondurma", d)!.Tam("gun_sayisi"));
        Assert.Equal(u["bitis_tarihi"], s.Uyelik(uye)["bitis_tarihi"]);
        Assert.Equal("rezerve", s.App.Bul("rezervasyon", rez)!.Metin("durum"));

        // Approving moves the membership end by the 10 frozen days. It also cancels the day-5
        // reservation inside the window and refunds its credit, so remaining sessions are back to
        // 8.
        s.Kaydet("dondurma", new Kayit { ["durum"] = "onaylandi" }, d);
        var v = s.Uyelik(uye);
        Assert.Equal((TurkishFormat.TarihEkle(u.Metin("bitis_tarihi"), 10), 10L), (v.Metin("bitis_tarihi"), v.Tam("dondurulan_gun")));
        var r = s.App.Bul("rezervasyon", rez)!;
        Assert.Equal(("iptal", "iade", 8m), (r.Metin("durum"), r.Metin("kredi_durumu"), v.Ondalik("kalan_seans")));

        s.App.Sil("dondurma", d);
        Assert.Equal((u.Metin("bitis_tarihi"), 0L), (s.Uyelik(uye).Metin("bitis_tarihi"), s.Uyelik(uye).Tam("dondurulan_gun")));
    }

    [Fact]
    public void KisaHakkiAsanKapaliPaketReddedilir_LimitDisiSayilmaz()
    {
        var uye = s.PaketliUye(s.Paket()); // 14 gün / 1 kez
        var u = s.Uyelik(uye).Id;
        // Days 1 to 6 are only 6 days, below the 7-day minimum.
        Red("en az 7 gün", () => Dondur(u, 1, 6));
        Red("önce olamaz", () => Dondur(u, 10, 9));
        // A freeze with limit_disi set does not use the single allowed freeze, so the 14-day
        // freeze below still fits.
        Dondur(u, 20, 29, limitDisi: 1);
        var d = Dondur(u, 1, 14);
        Red("hakkı", () => Dondur(u, 40, 46));
        s.OturumAc("resepsiyon");
        Red("yönetici", () => s.App.Sil("dondurma", d));
        s.App.Db.Calistir("UPDATE `uyelik` SET `durum` = 'bitti' WHERE `id` = ?", u);
        Red("açık", () => Dondur(u, 90, 99, "talep")); // bitiş: 59 + 24 gün dondurma
    }

    [Fact]
    public void OlcumVkiBelKalcaSaglikUyarisi_EgitmenYalnizKendiUyesiniGorur()
    {
        var a = s.Uye();
        var b = s.Uye();
        s.Kaydet("olcum", new Kayit { ["uye_id"] = b, ["tarih"] = Gun(-1), ["kilo_kg"] = 60 });
        var ilk = s.Kaydet("olcum", new Kayit
        { ["uye_id"] = a, ["tarih"] = Gun(-30), ["boy_cm"] = 170, ["kilo_kg"] = 68, ["bel_cm"] = 70, ["kalca_cm"] = 100, ["saglik_notu"] = "Bel fıtığı" });
        var o = s.App.Bul("olcum", ilk)!;
        // BMI is 68 / 1.70² = 23.53, rounded to 23.5, and waist/hip is 70 / 100 = 0.7. The health
        // note flags the member.
        Assert.Equal((23.5m, 0.7m, 1L), (o.Ondalik("vki"), o.Ondalik("bel_kalca"), s.App.Bul("uye", a)!.Tam("saglik_uyarisi")));

        var eg = s.Egitmen(new Kayit { ["kullanici_id"] = s.OturumAc("egitmen") });
        var son = s.App.Bul("olcum", s.Kaydet("olcum", new Kayit { ["uye_id"] = a, ["tarih"] = Gun(0), ["kilo_kg"] = 66.5m }))!;
        // No height is given, yet 66.5 / 1.70² = 23.01 gives 23, which matches the 170 cm recorded
        // earlier. The trainer tied to the logged-in user is stamped on the row.
        Assert.Equal((23m, eg), (son.Ondalik("vki"), son.Tam("egitmen_id")));
        Assert.Equal(1, s.App.Bul("uye", a)!.Tam("saglik_uyarisi"));
        // Logged in as that trainer, only member a's two measurements are listed, not member b's.
        Assert.Equal(new[] { a, a }, s.App.Listele("olcum", new Kosul()).Select(k => k.Tam("uye_id")));
        Red("rıza", () => s.Kaydet("olcum", new Kayit { ["uye_id"] = s.Uye(new Kayit { ["kvkk_acik_riza"] = 0 }), ["kilo_kg"] = 60 }));
    }
}
