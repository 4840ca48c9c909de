/*
 * Tests trainer pay: per-session fee rules, building pay statements from sessions with completed
 * attendance, tax arithmetic on a saved statement, and the EFT export to Excel. Ucret creates a
 * fresh lesson type and trainer for each call and prices one session for a given attendee count.
 * Hakedis saves a statement and reads it back so the computed fields can be checked.
 */
using ClosedXML.Excel;
using CY.Veri;
using Xunit;
using static SeansKapi.Tests.Studyo;

namespace SeansKapi.Tests;

public sealed class HakedisTestleri : IDisposable
{
    readonly Studyo s = new();
    public void Dispose() => s.Dispose();

    SessionRules.SeansUcretSonucu Ucret(long n, Kayit tip, Kayit? eg = null) => SessionRules.SeansUcreti(s.App,
        new Kayit { ["katilan_sayisi"] = n, ["ders_tipi_id"] = s.DersTipi(tip), ["egitmen_id"] = s.Egitmen(eg) });

    Kayit Hakedis(Kayit k) => s.App.Bul("egitmen_hakedis", s.Kaydet("egitmen_hakedis", k))!;

    [Fact]
    public void UcretKurallari_EgitmeneOzelTutar()
    {
        var kisi = new Kayit { ["egitmen_ucret_tipi"] = "kisi_basi", ["kisi_ucreti"] = 200, ["asgari_ders_ucreti"] = 800 };
        // At 200 per head, 3 people give 600, which is raised to the 800 minimum; 5 people give
        // 1000.
        Assert.Equal((800m, 1000m), (Ucret(3, kisi).Tutar, Ucret(5, kisi).Tutar));
        var esik = new Kayit { ["egitmen_ucret_tipi"] = "sabit_arti_esik_ustu", ["kisi_esigi"] = 4, ["kisi_ucreti"] = 150 };
        // The fixed 900 plus 150 for each of the 2 people above the threshold of 4 gives 900 + 300
        // = 1200.
        var u = Ucret(6, esik);
        Assert.Equal((1200m, 6L), (u.Tutar, u.Katilimci));
        Assert.Contains("4 kişi üstü 2", u.Kural);
        var ozel = new Kayit { ["ucret_ozel_kural"] = 1, ["sabit_ucret_ozel"] = 1000 };
        // The trainer's own fixed fee of 1000 replaces 900, giving 1000 + 300 = 1300.
        u = Ucret(6, esik, ozel); // kişi ücreti boş: ders tipinden
        Assert.Equal(1300m, u.Tutar);
        Assert.Contains("özel", u.Kural);
        // With a plain lesson type and 2 people, the trainer's 1000 is the whole fee.
        Assert.Equal(1000m, Ucret(2, new Kayit(), ozel).Tutar);
    }

    [Fact]
    public void TaslakHakedisSeanslariBaglar_SilinenSeanslariSerbestBirakir()
    {
        var (salon, _) = s.Salon(2);
        var tip = s.DersTipi(); // sabit 900
        long a = s.Egitmen(), b = s.Egitmen();
        long Yap(long eg, int gun) { var id = s.Seans(tip, salon, eg, Gun(gun)); SessionRules.YoklamaTamamla(s.App, id, new(), new()); return id; }
        long[] sa = [Yap(a, -2), Yap(a, -1)];
        Yap(b, -3);
        s.Seans(tip, salon, a, Gun(-1), "10:00"); // yoklaması yok: girmez
        // Trainer b is billed first and the general run then finds only a. A third run finds
        // nothing left unlinked.
        Assert.Equal(1, SessionRules.HakedisOlustur(s.App, Gun(-3), Gun(0), b));
        Assert.Equal(1, SessionRules.HakedisOlustur(s.App, Gun(-3), Gun(0)));
        Assert.Equal(0, SessionRules.HakedisOlustur(s.App, Gun(-3), Gun(0)));
        var h = s.App.Listele("egitmen_hakedis", new Kosul { ["egitmen_id"] = a }).Single();
        // Two attended sessions at the fixed 900 each give 1800.
        Assert.Equal((2L, 1800m, "taslak"), (h.Tam("seans_sayisi"), h.Ondalik("ders_toplami"), h.Metin("durum")));
        foreach (var x in sa.Select(i => s.App.Bul("ders_seans", i)!))
            Assert.Equal((h.Id, 900m), (x.Tam("hakedis_id"), x.Ondalik("hakedis_tutar")));
        s.App.Sil("egitmen_hakedis", h.Id);
        // Deleting a draft statement clears the link on its sessions, so they can be billed again.
        Assert.True(s.App.Bul("ders_seans", sa[0])!.Bos("hakedis_id"));
        Assert.Equal(1, SessionRules.HakedisOlustur(s.App, Gun(-3), Gun(0), a));
    }

    [Fact]
    public void BrutStopajKdvNet_OdenmisSilinemez()
    {
        var eg = s.Egitmen(new Kayit { ["kdv_mukellefi"] = 1, ["stopaj_orani"] = null }); // oran boş: %20
        var h = Hakedis(new Kayit { ["egitmen_id"] = eg, ["ders_toplami"] = 1000, ["ek_odeme"] = 200, ["kesinti"] = 100 });
        // Gross is 1000 + 200 − 100 = 1100. Withholding and VAT are each 20% = 220, so net is 1100
        // − 220 + 220 = 1100.
        Assert.Equal((1100m, 220m, 220m, 1100m), (h.Ondalik("brut_tutar"), h.Ondalik("stopaj_tutari"), h.Ondalik("kdv_tutari"), h.Ondalik("net_odenecek")));
        Assert.Equal("HK" + h.Id.ToString("00000"), h.Metin("hakedis_no"));
        var bordro = Hakedis(new Kayit { ["egitmen_id"] = s.Egitmen(new Kayit { ["calisma_tipi"] = "bordrolu" }), ["ders_toplami"] = 1000 });
        Assert.Equal((0m, 1000m), (bordro.Ondalik("stopaj_tutari"), bordro.Ondalik("net_odenecek")));
        s.Kaydet("egitmen_hakedis", new Kayit { ["durum"] = "odendi", ["ek_odeme"] = 300 }, h.Id);
        // Gross is still recalculated on a paid statement: 1000 + 300 − 100 = 1200.
        Assert.Equal(1200m, s.App.Bul("egitmen_hakedis", h.Id)!.Ondalik("brut_tutar"));
        Assert.Contains("silinemez", Assert.Throws<Hata>(() => s.App.Sil("egitmen_hakedis", h.Id)).Message);
    }

    [Fact]
    public void EftListesiOnayliOdenmemisleriExceleYazar()
    {
        HakedisSayfasi.EftListesi(s.App);
        Assert.Equal("Ödeme bekleyen onaylı hakediş yok.", s.App.Bildirimler[^1].Mesaj);
        var eg = s.Egitmen(new Kayit { ["iban"] = "TR330006100519786457841326" });
        Hakedis(new Kayit { ["egitmen_id"] = eg, ["ders_toplami"] = 1200, ["durum"] = "onaylandi", ["donem_bas"] = Gun(-30), ["donem_bit"] = Gun(-1) });
        Hakedis(new Kayit { ["egitmen_id"] = eg, ["ders_toplami"] = 500, ["durum"] = "odendi" });
        HakedisSayfasi.EftListesi(s.App);
        // The file path is taken from the last notification, after the " kaydedildi: " marker.
        var yol = s.App.Bildirimler[^1].Mesaj.Split(" kaydedildi: ")[1];
        try
        {
            using var wb = new XLWorkbook(yol);
            var ws = wb.Worksheet(1);
            // Only the approved, unpaid statement is written, giving a header plus one row; the
            // paid one is left out.
            Assert.Equal(2, ws.LastRowUsed()!.RowNumber());
            // The net in column 9 is 1200 minus 20% withholding, which is 960.
            Assert.Equal(("TR330006100519786457841326", 960m), (ws.Cell(2, 3).GetString(), ws.Cell(2, 9).GetValue<decimal>()));
        }
        finally { File.Delete(yol); }
    }
}
