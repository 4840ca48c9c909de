/*
 * Tests sales, the memberships and payment plans an approved sale creates, installment collection,
 * the daily status refresh and the renewal list. Satir builds one line item at 20% VAT, Plan lists
 * a sale's payment rows by installment number, and Reddet asserts that a rejection message
 * contains a keyword. Most tests sell through Studyo helpers and then read back memberships,
 * payment rows and the member card to check derived amounts and statuses.
 */
using CY.Veri;
using Xunit;

namespace SeansKapi.Tests;

public class SatisTestleri : IDisposable
{
    readonly Studyo s = new();
    Uygulama App => s.App;
    public void Dispose() => s.Dispose();

    static Kayit[] Satir(long paket, decimal fiyat) => [new Kayit { ["paket_id"] = paket, ["miktar"] = 1, ["birim_fiyat"] = fiyat, ["indirim_yuzde"] = 0, ["kdv_orani"] = 20 }];
    List<Kayit> Plan(long satis) => App.Listele("tahsilat", new Kosul { ["satis_id"] = satis }, "taksit_no ASC");
    static void Reddet(Action a, string kelime) => Assert.Contains(kelime, Assert.ThrowsAny<Hata>(a).Message);

    [Fact]
    public void SatisOnayi_UyelikPlanVeDenemeDersi()
    {
        var paket = s.Paket(new Kayit { ["seans_adedi"] = 12, ["fiyat"] = 9000 });
        var uye = s.Uye(new Kayit { ["durum"] = "aday" });
        var taslak = s.Kaydet("satis", new Kayit { ["tarih"] = "2026-01-31", ["uye_id"] = uye, ["durum"] = "taslak", ["odeme_sekli"] = "taksit", ["pesinat"] = 1000,
            ["taksit_sayisi"] = 3, ["ilk_taksit_tarihi"] = "2026-01-31", ["tahsil_edildi"] = 1, ["odeme_araci"] = "kredi_karti" }, dt: Satir(paket, 9000));
        // A draft sale creates no payment plan and no membership.
        Assert.Empty(Plan(taslak));
        Assert.Equal(0, App.Say("uyelik", new Kosul { ["uye_id"] = uye }));

        s.Kaydet("satis", new Kayit { ["durum"] = "onaylandi" }, taslak);
        var plan = Plan(taslak);
        // The down payment is 1000, and the remaining 8000 is split three ways: 2666.66 twice and
        // 2666.68 last, so the rows add back up to 9000.
        Assert.Equal([1000m, 2666.66m, 2666.66m, 2666.68m], plan.Select(t => t.Ondalik("tutar")));
        // Later due dates step one month at a time and fall back to the last day of a shorter
        // month.
        Assert.Equal(["2026-01-31", "2026-01-31", "2026-02-28", "2026-03-31"], plan.Select(t => t.Metin("vade_tarihi")));
        // The down payment is paid because tahsil_edildi is set; the first installment, due on the
        // sale date, already counts as overdue.
        Assert.Equal(["odendi", "gecikti"], plan.Take(2).Select(t => t.Metin("durum")));
        var satis = App.Bul("satis", taslak)!;
        // The price includes VAT: 9000 / 1.2 = 7500 net, so VAT is 1500.
        Assert.Equal((1500m, 9000m), (satis.Ondalik("kdv_toplam"), satis.Ondalik("genel_toplam")));
        Assert.StartsWith("S", satis.Metin("satis_no"));
        var u = App.Listele("uyelik", new Kosul { ["satis_id"] = taslak }).Single();
        // The unit value is 7500 / 12 = 625, and the end date falls 59 days after the sale date.
        Assert.Equal((12L, 7500m, 625m, 9000m, "2026-03-31", 14L), (u.Tam("toplam_seans"), u.Ondalik("net_tutar"), u.Ondalik("seans_birim_degeri"),
            u.Ondalik("brut_tutar"), u.Metin("bitis_tarihi"), u.Tam("dondurma_hakki_gun")));
        // Approving the sale turns the candidate member active.
        Assert.Equal("aktif", App.Bul("uye", uye)!.Metin("durum"));
        Reddet(() => App.Sil("satis", taslak), "Onaylanmış satış silinemez");

        // Deneme dersi: aday aktifleşmez; aynı telefona ikinci kez satılmaz
        var deneme = s.Paket(new Kayit { ["tur"] = "deneme_dersi", ["seans_adedi"] = 1, ["gecerlilik_gun"] = 14, ["fiyat"] = 500 });
        var aday = s.Uye(new Kayit { ["durum"] = "aday", ["telefon"] = "0532 111 22 33" });
        s.Sat(aday, deneme);
        Assert.Equal("aday", App.Bul("uye", aday)!.Metin("durum"));
        var ikinci = s.Uye(new Kayit { ["telefon"] = "+90 532 1112233" });
        // The two phone numbers differ only in format and are expected to match as the same
        // number.
        Reddet(() => s.Sat(ikinci, deneme), "deneme");
    }

    [Fact]
    public void Uyelik_SayaclarBitisVeDurum()
    {
        var paket = s.Paket();
        var uye = s.PaketliUye(paket);
        var u = s.Uyelik(uye);
        // Adds two extra sessions and five extra days to the membership.
        s.Kaydet("uyelik", new Kayit { ["ek_seans"] = 2, ["uzatma_gun"] = 5 }, u.Id);
        s.Rez(s.Seans(s.DersTipi(), s.Salon(1).Salon, s.Egitmen(), Studyo.Gun(5)), uye);
        u = App.Bul("uyelik", u.Id)!;
        // 8 + 2 credits with one reserved leaves 9. The end is day 59 plus the 5 extra days.
        Assert.Equal((9m, 1m, "aktif", Studyo.Gun(64)), (u.Ondalik("kalan_seans"), u.Ondalik("rezerve_seans"), u.Metin("durum"), u.Metin("bitis_tarihi")));
        Assert.StartsWith("UY", u.Metin("uyelik_no"));
        var kart = App.Bul("uye", uye)!;
        // The member card carries the same remaining credits and end date.
        Assert.Equal((9m, Studyo.Gun(64)), (kart.Ondalik("kalan_seans"), kart.Metin("paket_bitis")));

        s.Sat(uye, paket, new Kayit { ["tarih"] = Studyo.Gun(3) });
        // A sale dated three days ahead leaves its membership waiting to start.
        Assert.Equal("beklemede", s.Uyelik(uye).Metin("durum"));
        var eski = s.Sat(uye, paket, new Kayit { ["tarih"] = Studyo.Gun(-90), ["odeme_sekli"] = "taksit", ["pesinat"] = 0, ["taksit_sayisi"] = 2 });
        // A sale dated 90 days back has already ended by the time it is recorded.
        Assert.Equal("bitti", s.Uyelik(uye).Metin("durum"));

        // İptal: üyelik iptal, ödenmemiş plan satırları iptal
        s.Kaydet("satis", new Kayit { ["durum"] = "iptal" }, eski);
        Assert.Equal("iptal", s.Uyelik(uye).Metin("durum"));
        Assert.All(Plan(eski), t => Assert.Equal("iptal", t.Metin("durum")));
    }

    [Fact]
    public void Tahsilat_KismiGecikenVeBorc()
    {
        var uye = s.Uye();
        Assert.Equal(["odendi"], Plan(s.Sat(uye, s.Paket())).Select(t => t.Metin("durum")));
        var satis = s.Sat(uye, s.Paket(), new Kayit { ["tarih"] = Studyo.Gun(-40), ["odeme_sekli"] = "taksit", ["pesinat"] = 2000, ["taksit_sayisi"] = 3, ["ilk_taksit_tarihi"] = Studyo.Gun(-10) });
        var plan = Plan(satis);
        Assert.Equal((2000m, "odendi"), (plan[0].Ondalik("odenen_tutar"), plan[0].Metin("durum")));
        // The installment due 10 days ago counts 10 days late, while the next one is not yet due.
        Assert.Equal((2000m, "gecikti", 10L), (plan[1].Ondalik("tutar"), plan[1].Metin("durum"), App.Bul("tahsilat", plan[1].Id)!.Tam("gecikme_gun")));
        Assert.Equal((0L, "planlandi"), (App.Bul("tahsilat", plan[2].Id)!.Tam("gecikme_gun"), plan[2].Metin("durum")));
        Assert.Equal(2000m, App.Bul("uye", uye)!.Ondalik("geciken_borc"));
        Assert.Equal(0m, SessionRules.UyeBorc(App, uye, 10));

        // odenen_tutar holds the total paid so far: 500 of 2000 is partial, and 1500 stays open.
        s.Kaydet("tahsilat", new Kayit { ["odenen_tutar"] = 500 }, plan[1].Id);
        var t = App.Bul("tahsilat", plan[1].Id)!;
        Assert.Equal(("kismi", TurkishFormat.Bugun(), 1500m), (t.Metin("durum"), t.Metin("odeme_tarihi"), SessionRules.UyeBorc(App, uye, 3)));
        Assert.StartsWith("M", t.Metin("makbuz_no"));
        // Setting it to the full 2000 marks the row as paid.
        s.Kaydet("tahsilat", new Kayit { ["odenen_tutar"] = 2000 }, plan[1].Id);
        Assert.Equal("odendi", App.Bul("tahsilat", plan[1].Id)!.Metin("durum"));

        s.OturumAc("resepsiyon");
        Reddet(() => App.Sil("tahsilat", plan[2].Id), "yalnızca yönetici");
    }

    [Fact]
    public void GunlukGuncelle_BitenUyelikVeGecikenTaksit()
    {
        var uye = s.Uye();
        var satis = s.Sat(uye, s.Paket(), new Kayit { ["tarih"] = Studyo.Gun(-61), ["tahsil_edildi"] = 0 });
        var u = s.Uyelik(uye).Id;
        var t = Plan(satis)[0].Id;
        // Resets rows to stale states and sets every member's ban to end yesterday, so each
        // refresh has something to correct.
        void Bayat() => App.Db.Calistir("UPDATE uyelik SET durum = 'aktif'; UPDATE tahsilat SET durum = 'planlandi'; UPDATE uye SET rezervasyon_engel_bitis = ?", Studyo.Gun(-1));
        Bayat();
        // With the flag, the refresh ends the membership whose end date has passed, marks the
        // unpaid row overdue and clears the expired ban.
        SessionRules.GunlukGuncelle(App, true);
        Assert.Equal(("bitti", "gecikti"), (App.Bul("uyelik", u)!.Metin("durum"), App.Bul("tahsilat", t)!.Metin("durum")));
        Assert.True(App.Bul("uye", uye)!.Bos("rezervasyon_engel_bitis"));
        Bayat();
        // Without the flag, this second refresh is expected to leave the reset membership active.
        SessionRules.GunlukGuncelle(App);
        Assert.Equal("aktif", App.Bul("uyelik", u)!.Metin("durum"));
    }

    [Fact]
    public void YenilemeListesi_AzKalanVeYakinBiten()
    {
        var az = s.PaketliUye(s.Paket(new Kayit { ["ad"] = "İki", ["seans_adedi"] = 2 }));
        var yakin = s.PaketliUye(s.Paket(new Kayit { ["ad"] = "Kısa", ["gecerlilik_gun"] = 5 }));
        s.PaketliUye(s.Paket());
        // This member bought another package, so the low credit count does not put them on the
        // list.
        var yenilemis = s.PaketliUye(s.Paket(new Kayit { ["seans_adedi"] = 2 }));
        s.Sat(yenilemis, s.Paket());
        var l = SessionRules.YenilemeListesi(App);
        // The expected order is the short-validity package first, then the two-session one; the
        // plain package is not listed.
        Assert.Equal([yakin, az], l.Select(x => x.Tam("uye_id")));
        Assert.Equal(["Kısa", "İki"], l.Select(x => x.Metin("_paket")));
    }
}
