/*
 * Tests sessions, equipment, reservations, the waiting list, cancellation, attendance and week
 * copying, using a per-test Studyo fixture and reading rows back with R and S after each step.
 * Most checks read the counters and statuses that saving one row is expected to update on related
 * rows, such as membership credits, session occupancy and waiting order. Red captures the message
 * of a rejected reservation. Ozet packs a reservation's status, credit state and waiting position.
 * SaatSonra places a session a given number of hours from SessionRules.Simdi, so cancel and
 * waiting-list cut-offs can be tested against the clock.
 */
using System.Globalization;
using CY.Veri;
using Xunit;

namespace SeansKapi.Tests;

/// <summary>Seans, alet, rezervasyon, bekleme listesi, iptal, yoklama ve hafta kopyalama kuralları (issue 4).</summary>
public sealed class RezervasyonTestleri : IDisposable
{
    readonly Studyo st = new();
    Uygulama App => st.App;
    public void Dispose() => st.Dispose();

    Kayit R(long id) => App.Bul("rezervasyon", id)!;
    Kayit S(long id) => App.Bul("ders_seans", id)!;
    string Red(long seans, long uye) => Assert.ThrowsAny<Hata>(() => st.Rez(seans, uye)).Message;
    static (string, string, long) Ozet(Kayit r) => (r.Metin("durum"), r.Metin("kredi_durumu"), r.Tam("bekleme_sirasi"));
    /// <summary>Şu andan saat sonra başlayan seans.</summary>
    long SaatSonra(long dt, long salon, long eg, double saat)
    {
        var t = SessionRules.Simdi().AddHours(saat);
        // Invariant culture keeps the date and time text in the yyyy-MM-dd and HH:mm form that
        // session rows hold.
        return st.Seans(dt, salon, eg, t.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), t.ToString("HH:mm", CultureInfo.InvariantCulture));
    }

    [Fact]
    public void SeansBitisKapasiteVeCakisma()
    {
        var (salon, _) = st.Salon(3);
        long eg = st.Egitmen(), dt = st.DersTipi();
        var s = S(st.Seans(dt, salon, eg, Studyo.Gun(5), "7:00"));
        // The time 7:00 is stored padded as 07:00, and the capacity equals the salon's 3 machines.
        Assert.Equal(("07:00", "07:50", 3L), (s.Metin("baslangic_saati"), s.Metin("bitis_saati"), s.Tam("kapasite")));
        var mat = st.DersTipi(new Kayit { ["alet_turu"] = "yok", ["varsayilan_kapasite"] = 14 });
        // A lesson type with no equipment does not get its default of 14 here; the test expects
        // 10.
        Assert.Equal(10, S(st.Seans(mat, salon, st.Egitmen(), Studyo.Gun(5), "09:00")).Tam("kapasite"));
        // In the same salon, 07:30 falls inside 07:00–07:50.
        Assert.Contains("çakışma", Assert.Throws<Hata>(() => st.Seans(dt, salon, st.Egitmen(), Studyo.Gun(5), "07:30")).Message);
        // Another salon at 07:49 is also rejected, because the same trainer is still inside the
        // first session.
        Assert.Throws<Hata>(() => st.Seans(dt, st.Salon(1).Salon, eg, Studyo.Gun(5), "07:49"));
        // A start of exactly 07:50 is accepted, so the end time itself does not count as overlap.
        st.Seans(dt, salon, eg, Studyo.Gun(5), "07:50");
    }

    [Fact]
    public void RezervasyonKrediAletVeBeklemeSirasi()
    {
        var (salon, al) = st.Salon(2);
        var seans = st.Seans(st.DersTipi(), salon, st.Egitmen(), Studyo.Gun(10));
        // The second sale adds a 30-day package, so the member holds two memberships.
        var u1 = st.PaketliUye(st.Paket(), new Kayit { ["tercih_alet_id"] = al[1] });
        st.Sat(u1, st.Paket(new Kayit { ["gecerlilik_gun"] = 30 }));
        var r1 = R(st.Rez(seans, u1));
        var erken = st.Uyelik(u1);
        // The reservation draws on the membership st.Uyelik returns, takes the preferred machine
        // al[1] and blocks one credit.
        Assert.Equal((erken.Id, al[1], "rezerve", "bloke"), (r1.Tam("uyelik_id"), r1.Tam("alet_id"), r1.Metin("durum"), r1.Metin("kredi_durumu")));
        // One of 8 credits is blocked, leaving 7.
        Assert.Equal((1m, 7m), (erken.Ondalik("rezerve_seans"), erken.Ondalik("kalan_seans")));
        // With al[1] taken, the next member gets al[0].
        Assert.Equal(al[0], R(st.Rez(seans, st.PaketliUye(st.Paket()))).Tam("alet_id"));
        var u3 = st.PaketliUye(st.Paket());
        // The third member finds both machines taken, so they wait at position 1 with no credit
        // blocked.
        Assert.Equal(("bekleme", "yok", 1L), Ozet(R(st.Rez(seans, u3))));
        Assert.Equal(2L, R(st.Rez(seans, st.PaketliUye(st.Paket()))).Tam("bekleme_sirasi"));
        Assert.Equal((0m, 8m), (st.Uyelik(u3).Ondalik("rezerve_seans"), st.Uyelik(u3).Ondalik("kalan_seans")));
        Assert.Equal((2L, 2L), (S(seans).Tam("dolu_sayisi"), S(seans).Tam("bekleyen_sayisi")));
    }

    [Fact]
    public void RezervasyonRetleriKendiMesajiyla()
    {
        var (salon, _) = st.Salon(3);
        var eg = st.Egitmen();
        long Seans(Kayit? ek, string saat, int gun = 10) => st.Seans(st.DersTipi(ek), salon, eg, Studyo.Gun(gun), saat);
        var paket = st.Paket();
        var uye = st.PaketliUye(paket);
        Assert.Contains("seviye", Red(Seans(new Kayit { ["seviye"] = "ileri" }, "07:00"), uye));
        Assert.Contains("Hamile", Red(Seans(new Kayit { ["seviye"] = "hamile", ["kategori"] = "hamile" }, "08:00"), uye));
        var seans = Seans(null, "09:00");
        Assert.Contains("paket", Red(seans, st.Uye()));
        Assert.Contains("paket", Red(seans, st.PaketliUye(st.Paket(new Kayit { ["gecerli_kategoriler"] = "grup_mat" }))));
        var haftalik = st.PaketliUye(st.Paket(new Kayit { ["haftalik_limit"] = 1 }));
        st.Rez(seans, haftalik);
        // Day 11 is chosen if it shares day 10's week, otherwise day 9. The second session
        // therefore always falls in the same week and hits the limit of 1.
        var ayniHafta = Seans(null, "11:00", 10 + (SessionRules.HaftaBasi(Studyo.Gun(10)) == SessionRules.HaftaBasi(Studyo.Gun(11)) ? 1 : -1));
        Assert.Contains("haftalık", Red(ayniHafta, haftalik));
        // Freeze days 8 to 14 cover the day-10 session.
        st.Kaydet("dondurma", new Kayit { ["uyelik_id"] = st.Uyelik(uye).Id, ["baslangic_tarihi"] = Studyo.Gun(8), ["bitis_tarihi"] = Studyo.Gun(14), ["durum"] = "onaylandi", ["limit_disi"] = 0 });
        Assert.Contains("dondurul", Red(seans, uye));
        // A no-show ban that ends today still blocks booking.
        var cezali = st.PaketliUye(paket, new Kayit { ["rezervasyon_engel_bitis"] = Studyo.Gun(0) });
        Assert.Contains("Gelmeme", Red(seans, cezali));
        var ikinci = st.PaketliUye(paket);
        st.Rez(seans, ikinci);
        Assert.Contains("zaten", Red(seans, ikinci));
        Assert.Contains("Pasif", Red(seans, st.PaketliUye(paket, new Kayit { ["durum"] = "pasif" })));
    }

    [Fact]
    public void IptalDersTipiSuresiKrediOraniVeGeriAlma()
    {
        var (salon, _) = st.Salon(2);
        long eg = st.Egitmen(), dt = st.DersTipi(new Kayit { ["iptal_suresi_saat"] = 24 });
        var paket = st.Paket(new Kayit { ["aylik_ucretsiz_gec_iptal"] = 0 });
        var uye = st.PaketliUye(paket);
        // Half a credit is burned on a late cancel.
        App.AyarYaz("gec_iptal_kredi_orani", "50");
        // 30 hours ahead is outside the 24-hour cancel window; the 20-hour session below is inside
        // it.
        var erken = st.Rez(SaatSonra(dt, salon, eg, 30), uye);
        var seans = SaatSonra(dt, salon, eg, 20);
        var gec = st.Rez(seans, uye);
        foreach (var r in new[] { erken, gec }) st.Kaydet("rezervasyon", new Kayit { ["durum"] = "iptal" }, r);
        Assert.Equal(("iptal", "iade"), (R(erken).Metin("durum"), R(erken).Metin("kredi_durumu")));
        Assert.Equal(("gec_iptal", "yandi", 0.5m), (R(gec).Metin("durum"), R(gec).Metin("kredi_durumu"), R(gec).Ondalik("kredi")));
        // 8 − 0.5 = 7.5.
        Assert.Equal((0.5m, 7.5m), (st.Uyelik(uye).Ondalik("yanan_seans"), st.Uyelik(uye).Ondalik("kalan_seans")));
        // Cancelling the late-cancelled reservation again turns it into a full refund, back to 8
        // credits.
        st.Kaydet("rezervasyon", new Kayit { ["durum"] = "iptal" }, gec);
        Assert.Equal(("iptal", "iade", 8m), (R(gec).Metin("durum"), R(gec).Metin("kredi_durumu"), st.Uyelik(uye).Ondalik("kalan_seans")));
        // dondurmanın iptal ettiği rezervasyon geç iptal sayılmaz
        var diger = st.PaketliUye(paket);
        var rd = st.Rez(seans, diger);
        st.Kaydet("dondurma", new Kayit { ["uyelik_id"] = st.Uyelik(diger).Id, ["baslangic_tarihi"] = Studyo.Gun(0), ["bitis_tarihi"] = Studyo.Gun(7), ["durum"] = "onaylandi" });
        Assert.Equal(("iptal", "iade"), (R(rd).Metin("durum"), R(rd).Metin("kredi_durumu")));
    }

    [Fact]
    public void BeklemeListesiOtomatikVeKapanistaElle()
    {
        var (salon, al) = st.Salon(1);
        long eg = st.Egitmen(), dt = st.DersTipi(), paket = st.Paket();
        var seans = st.Seans(dt, salon, eg, Studyo.Gun(10));
        // With one machine, the first member books and the other two wait in order.
        var r = new[] { 1, 2, 3 }.Select(_ => st.Rez(seans, st.PaketliUye(paket))).ToArray();
        // Cancelling the booked reservation promotes the first waiter onto the freed machine and
        // blocks its credit.
        st.Kaydet("rezervasyon", new Kayit { ["durum"] = "iptal" }, r[0]);
        Assert.Equal(("rezerve", "bloke", al[0]), (R(r[1]).Metin("durum"), R(r[1]).Metin("kredi_durumu"), R(r[1]).Tam("alet_id")));
        Assert.Equal("bekleme", R(r[2]).Metin("durum"));

        var yakin = SaatSonra(dt, salon, eg, 1); // bekleme_kapanis_saat 2: otomatik yükseltme kapalı
        var a = st.Rez(yakin, st.PaketliUye(paket));
        var b = st.Rez(yakin, st.PaketliUye(paket));
        st.Kaydet("rezervasyon", new Kayit { ["durum"] = "iptal" }, a);
        Assert.Equal("bekleme", R(b).Metin("durum"));
        // Manual promotion, by setting the status to rezerve, works while a place is free.
        st.Kaydet("rezervasyon", new Kayit { ["durum"] = "rezerve", ["aciklama"] = "Bekleme listesinden elle yükseltildi." }, b);
        Assert.Equal(("rezerve", "bloke"), (R(b).Metin("durum"), R(b).Metin("kredi_durumu")));
        // The first session's only machine is held by r[1], so promoting r[2] there is refused.
        Assert.Contains("boş yer", Assert.Throws<Hata>(() => st.Kaydet("rezervasyon", new Kayit { ["durum"] = "rezerve" }, r[2])).Message);
    }

    [Fact]
    public void AletArizasiBeklemeBasinaAlirOnarimGeriAlir()
    {
        var (salon, al) = st.Salon(2);
        var paket = st.Paket();
        var seans = st.Seans(st.DersTipi(), salon, st.Egitmen(), Studyo.Gun(10));
        var r = new[] { 1, 2, 3 }.Select(_ => st.Rez(seans, st.PaketliUye(paket))).ToArray();
        // Putting al[0] under maintenance drops capacity to 1. Its reservation r[0] moves to the
        // head of the waiting list at position 0, and its credit is refunded.
        st.Kaydet("alet", new Kayit { ["durum"] = "bakimda" }, al[0]);
        Assert.Equal(("bekleme", "iade", 0L), Ozet(R(r[0])));
        Assert.Equal((1L, 1L, 2L), (S(seans).Tam("kapasite"), S(seans).Tam("dolu_sayisi"), S(seans).Tam("bekleyen_sayisi")));
        Assert.Equal(8m, st.Uyelik(R(r[0]).Tam("uye_id")).Ondalik("kalan_seans"));
        // Reactivating the machine restores capacity 2 and rebooks r[0] ahead of r[2].
        st.Kaydet("alet", new Kayit { ["durum"] = "aktif" }, al[0]);
        Assert.Equal(("rezerve", "bloke"), (R(r[0]).Metin("durum"), R(r[0]).Metin("kredi_durumu")));
        Assert.Equal(("bekleme", 2L), (R(r[2]).Metin("durum"), S(seans).Tam("kapasite")));
    }

    [Fact]
    public void DersIptaliTumKredileriIadeEder()
    {
        var (salon, _) = st.Salon(1);
        var paket = st.Paket();
        var seans = st.Seans(st.DersTipi(), salon, st.Egitmen(), Studyo.Gun(10));
        var u1 = st.PaketliUye(paket);
        // With one machine, r2 is on the waiting list, yet both reservations end as ders_iptal.
        long r1 = st.Rez(seans, u1), r2 = st.Rez(seans, st.PaketliUye(paket));
        st.Kaydet("ders_seans", new Kayit { ["durum"] = "iptal", ["iptal_nedeni"] = "Stüdyo tarafından iptal" }, seans);
        Assert.Equal(("ders_iptal", "iade", "ders_iptal"), (R(r1).Metin("durum"), R(r1).Metin("kredi_durumu"), R(r2).Metin("durum")));
        Assert.Equal((0L, 0L, 8m), (S(seans).Tam("dolu_sayisi"), S(seans).Tam("bekleyen_sayisi"), st.Uyelik(u1).Ondalik("kalan_seans")));
    }

    [Fact]
    public void YoklamaKrediSeviyeVeGelmemeCezasi()
    {
        var (salon, _) = st.Salon(3);
        long eg = st.Egitmen(), dt = st.DersTipi(), paket = st.Paket();
        // A single no-show is enough to trigger the booking ban.
        App.AyarYaz("gelmedi_ceza_esigi", "1");
        var seans = st.Seans(dt, salon, eg, Studyo.Gun(-1));
        var u = new[] { 1, 2, 3 }.Select(_ => st.Uye()).ToArray();
        foreach (var x in u) st.Sat(x, paket, new Kayit { ["tarih"] = Studyo.Gun(-5) });
        var r = u.Select(x => st.Rez(seans, x)).ToArray();
        // r[1] is missing from the map and is expected to end as gelmedi with its credit burned.
        // u[0] is listed for a level-up, and the return value is the attended count.
        var n = SessionRules.YoklamaTamamla(App, seans, new() { [r[0]] = "katildi", [r[2]] = "gelmedi" }, [u[0]]);
        Assert.Equal(1, n);
        Assert.Equal(("katildi", "kullanildi", "gelmedi", "yandi"), (R(r[0]).Metin("durum"), R(r[0]).Metin("kredi_durumu"), R(r[1]).Metin("durum"), R(r[1]).Metin("kredi_durumu")));
        Assert.Equal((1m, 1m), (st.Uyelik(u[0]).Ondalik("kullanilan_seans"), st.Uyelik(u[1]).Ondalik("yanan_seans")));
        // u[0] moves up to orta, and the ban for u[2] runs until 7 days from today.
        Assert.Equal(("orta", Studyo.Gun(7)), (App.Bul("uye", u[0])!.Metin("seviye"), App.Bul("uye", u[2])!.Metin("rezervasyon_engel_bitis")));
        Assert.Equal(("yapildi", 1L, 1L), (S(seans).Metin("durum"), S(seans).Tam("yoklama_tamam"), S(seans).Tam("katilan_sayisi")));
        // Once attendance is done, neither the session nor its reservations can be deleted.
        Assert.Contains("silinemez", Assert.ThrowsAny<Hata>(() => App.Sil("ders_seans", seans)).Message);
        Assert.Contains("silinemez", Assert.ThrowsAny<Hata>(() => App.Sil("rezervasyon", r[0])).Message);
        var iptal = st.Seans(dt, salon, eg, Studyo.Gun(3));
        st.Kaydet("ders_seans", new Kayit { ["durum"] = "iptal" }, iptal);
        // Attendance on a cancelled session throws.
        Assert.Throws<Hata>(() => SessionRules.YoklamaTamamla(App, iptal, new(), []));
    }

    [Fact]
    public void YoklamaDersSuresiUzayincaPesPeseSeanstaDaKapanir()
    {
        var (salon, _) = st.Salon(2);
        long eg = st.Egitmen(), dt = st.DersTipi();
        var u = st.Uye();
        st.Sat(u, st.Paket(), new Kayit { ["tarih"] = Studyo.Gun(-5) });
        var seans = st.Seans(dt, salon, eg, Studyo.Gun(-1), "09:00");
        // A back-to-back session starts at 09:50 in the same salon.
        st.Seans(dt, salon, eg, Studyo.Gun(-1), "09:50");
        var r = st.Rez(seans, u);
        // Lengthening the lesson type to 60 minutes after the fact would make the first session
        // run into the next one.
        st.Kaydet("ders_tipi", new Kayit { ["sure_dk"] = 60 }, dt);
        Assert.Equal(1, SessionRules.YoklamaTamamla(App, seans, new() { [r] = "katildi" }, []));
        // The stored end time stays 09:50 and attendance still closes.
        Assert.Equal(("yapildi", "09:50", "katildi"), (S(seans).Metin("durum"), S(seans).Metin("bitis_saati"), R(r).Metin("durum")));
    }

    [Fact]
    public void HaftaKopyalamaAtlananlariSayar()
    {
        // Day offsets below are counted from the start of the week that contains today + 14.
        var hb = SessionRules.HaftaBasi(Studyo.Gun(14));
        string Gun(int n) => TurkishFormat.TarihEkle(hb, n);
        var (a, _) = st.Salon(2);
        var (b, _) = st.Salon(1);
        long dt = st.DersTipi(), e1 = st.Egitmen(), e2 = st.Egitmen();
        st.Seans(dt, a, e1, Gun(0), "07:00");
        st.Seans(dt, b, e2, Gun(2), "09:00");
        // This cancelled session sits in the source week.
        st.Kaydet("ders_seans", new Kayit { ["durum"] = "iptal" }, st.Seans(dt, a, e2, Gun(3), "09:00"));
        // The next week already has a 07:30 session in salon a.
        st.Seans(dt, a, e2, Gun(7), "07:30");
        // Two active source sessions copied into the next 2 weeks give 4 attempts. The day-0 07:00
        // copy on day 7 overlaps the existing 07:30 session, so 3 are created and 1 is skipped.
        Assert.Equal((3, 1), SessionRules.HaftaKopyala(App, hb, 2));
        var kopya = App.Listele("ders_seans", new Kosul { ["tarih"] = Gun(9) }).Single();
        // The day-2 copy on day 9 keeps salon b, its end time and b's capacity of 1.
        Assert.Equal((b, "09:50", 1L), (kopya.Tam("salon_alan_id"), kopya.Metin("bitis_saati"), kopya.Tam("kapasite")));
        // Limited to salon b over 3 weeks, days 9 and 16 already hold copies, so only day 23 is
        // new.
        Assert.Equal((1, 2), SessionRules.HaftaKopyala(App, hb, 3, b));
        // No copy exists on day 10, so the cancelled day-3 session was not copied.
        Assert.Empty(App.Listele("ders_seans", new Kosul { ["tarih"] = Gun(10) }));
    }
}
