/*
 * Integration tests for the studio's booking, waitlist, cancellation, freeze, sale and
 * instructor-pay rules. SkTestler.Kaydet registers five scenarios with the Davranis runner. Each
 * scenario creates records through app.Kaydet, reads the computed fields back with Bul or Listele,
 * and asserts them with Dogrula. The private helpers build fixtures in dependency order: Hazirla
 * creates an instructor, a class type and a package; SalonYap creates a room with reformers;
 * UyeYap creates a member who owns the package; Seans and Rez create a session and a reservation
 * that refer to those ids.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using CY.Veri;

namespace SeansKapi;

public static class SkTestler
{
    /// <summary>
    /// Keeps the tick and number formatting independent of the machine's culture, so suffixes and
    /// generated date strings stay predictable.
    /// </summary>
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    /// <summary>
    /// Passed to every fixture save in these tests, so all helper writes use the same save option.
    /// </summary>
    static readonly KaydetSecenek Sessiz = KaydetSecenek.SessizSecenek;

    /// <summary>
    /// Builds a six-character lowercase hex suffix from an MD5 hash of the current ticks plus a
    /// random number. It is appended to record names and equipment codes so that repeated runs
    /// create distinct fixtures.
    /// </summary>
    static string RastgeleEk()
    {
        return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(DateTime.Now.Ticks.ToString(Inv) + Random.Shared.Next(0, 99999).ToString()))).ToLowerInvariant()[..6];
    }

    /// <summary>Test kaydının açıkça verilmeyen alanlarını varsayılanlarla doldurur.</summary>
    static Kayit Birlestir(Kayit ek, Kayit varsayilan) { var k = varsayilan.Kopya(); if (ek != null) foreach (var kv in ek) k[kv.Key] = kv.Value; return k; }

    /// <summary>
    /// Carries the shared suffix and the saved ids of the instructor, class type and package, so
    /// later helpers and assertions can refer to them.
    /// </summary>
    sealed record Hazirlik(string Ek, long Egitmen, long Dt, long Paket);

    /// <summary>
    /// Saves an instructor, a class type and a package in that order and returns their ids. dersEk
    /// and paketEk are merged over the defaults through Birlestir, so any key they contain wins,
    /// including an explicit null.
    /// </summary>
    static Hazirlik Hazirla(Uygulama app, Kayit dersEk = null, Kayit paketEk = null)
    {
        var ek = RastgeleEk();
        // The instructor is a self-employed worker with a stopaj_orani of 20. The payroll check at
        // the end of the fifth test relies on that rate.
        var egitmen = app.Kaydet("egitmen", new Kayit
        {
            ["ad_soyad"] = "Test Eğitmen " + ek, ["calisma_tipi"] = "serbest_meslek", ["stopaj_orani"] = 20, ["aktif"] = 1
        }, secenek: Sessiz);
        // The default class type has varsayilan_kapasite 8, but the first test expects the real
        // capacity to follow the count of working reformers instead. The defaults also set a fixed
        // instructor fee of 900.
        var dt = app.Kaydet("ders_tipi", Birlestir(dersEk, new Kayit
        {
            ["ad"] = "Test Reformer " + ek, ["kategori"] = "grup_reformer", ["seviye"] = "baslangic", ["alet_turu"] = "reformer",
            ["sure_dk"] = 50, ["varsayilan_kapasite"] = 8, ["kredi_degeri"] = 1, ["min_katilimci"] = 1,
            ["egitmen_ucret_tipi"] = "sabit", ["sabit_ucret"] = 900, ["aktif"] = 1
        }), secenek: Sessiz);
        // The default package gives 8 sessions, 60 days of validity, a price of 8000 with 20% VAT,
        // one free late cancel per month and one freeze of up to 14 days. The cancel and freeze
        // tests depend on these limits.
        var paket = app.Kaydet("paket", Birlestir(paketEk, new Kayit
        {
            ["ad"] = "Test 8 Ders " + ek, ["tur"] = "seans_paketi", ["seans_adedi"] = 8, ["gecerlilik_gun"] = 60, ["fiyat"] = 8000,
            ["kdv_orani"] = 20, ["aylik_ucretsiz_gec_iptal"] = 1, ["dondurma_hakki_gun"] = 14, ["dondurma_adedi"] = 1, ["aktif"] = 1
        }), secenek: Sessiz);
        return new Hazirlik(ek, egitmen, dt, paket);
    }

    /// <summary>
    /// Creates a room and aletSayisi reformers placed at positions 1..n, and returns the room id
    /// with the equipment ids. With aletSayisi 0 the list comes back empty.
    /// </summary>
    static (long Salon, List<long> Aletler) SalonYap(Uygulama app, int aletSayisi)
    {
        var ek = RastgeleEk();
        // Room capacity is 10 people, which is above every reformer count used here. Capacity
        // assertions in the tests therefore measure the equipment limit, not the room.
        var salon = app.Kaydet("salon_alan", new Kayit { ["ad"] = "Test salonu " + ek, ["kapasite_kisi"] = 10, ["yerlesim_sutun"] = 3 }, secenek: Sessiz);
        var liste = new List<long>();
        // Equipment codes combine the suffix with the position, for example T3fa91c-2 for the
        // second reformer, so codes stay unique within a room.
        for (var i = 1; i <= aletSayisi; i++)
            liste.Add(app.Kaydet("alet", new Kayit { ["kod"] = "T" + ek + "-" + i, ["salon_alan_id"] = salon, ["tur"] = "reformer", ["konum_sira"] = i, ["durum"] = "aktif" }, secenek: Sessiz));
        return (salon, liste);
    }

    /// <summary>
    /// Appends seven digits to the prefix. Random.Next excludes its upper bound, so the value runs
    /// from 0 to 9999998, and PadLeft keeps it at exactly seven characters, for example 42 becomes
    /// 0000042.
    /// </summary>
    static string Telefon(string onek) => onek + Random.Shared.Next(0, 9999999).ToString(Inv).PadLeft(7, '0');

    /// <summary>
    /// Creates an active member and then an approved, collected cash sale of one unit of the
    /// package. The tests expect that sale to produce the membership that UyelikBul later finds.
    /// </summary>
    static long UyeYap(Uygulama app, long paketId, string seviye = "baslangic", int hamile = 0)
    {
        var uye = app.Kaydet("uye", new Kayit
        {
            ["ad_soyad"] = "Test Üye " + Random.Shared.Next(1000, 9999), ["telefon"] = Telefon("0555"), ["durum"] = "aktif",
            ["seviye"] = seviye, ["hamile"] = hamile, ["kvkk_acik_riza"] = 1
        }, secenek: Sessiz);
        // The package is reloaded so the sale line copies its actual price and VAT rate, including
        // any values overridden through paketEk.
        var paket = app.Bul("paket", paketId);
        app.Kaydet("satis", new Kayit { ["tarih"] = TurkishFormat.Bugun(), ["uye_id"] = uye, ["durum"] = "onaylandi", ["odeme_sekli"] = "pesin", ["tahsil_edildi"] = 1, ["odeme_araci"] = "nakit" },
            dt: new[] { new Kayit { ["paket_id"] = paketId, ["miktar"] = 1, ["birim_fiyat"] = paket.Ondalik("fiyat"), ["indirim_yuzde"] = 0, ["kdv_orani"] = paket.Ondalik("kdv_orani") } }, secenek: Sessiz);
        return uye;
    }

    /// <summary>
    /// Requests a rezerve reservation. The tests show that the app may change it to bekleme, assign
    /// an alet_id, or throw a Hata when a rule blocks it.
    /// </summary>
    static long Rez(Uygulama app, long seans, long uye) => app.Kaydet("rezervasyon", new Kayit { ["ders_seans_id"] = seans, ["uye_id"] = uye, ["durum"] = "rezerve" }, secenek: Sessiz);

    /// <summary>
    /// Returns the member's most recent membership by descending id, or null when the member has
    /// none.
    /// </summary>
    static Kayit UyelikBul(Uygulama app, long uye) =>
        app.Listele("uyelik", new Kosul { ["uye_id"] = uye }, "id DESC", 1).FirstOrDefault();

    /// <summary>
    /// Creates a planned session at the given date and time. The class type defaults to the
    /// fixture's, unless dt is given, as the pregnancy class check does.
    /// </summary>
    static long Seans(Uygulama app, Hazirlik c, long salon, string tarih, string saat, long? dt = null) =>
        app.Kaydet("ders_seans", new Kayit { ["tarih"] = tarih, ["baslangic_saati"] = saat, ["ders_tipi_id"] = dt ?? c.Dt, ["salon_alan_id"] = salon, ["egitmen_id"] = c.Egitmen, ["durum"] = "planli" }, secenek: Sessiz);

    /// <summary>
    /// Registers the scenarios with d.Test. Each lambda builds its own fixtures, so no scenario
    /// depends on records from another.
    /// </summary>
    public static void Kaydet(Davranis d)
    {
        // --- Reformer kapasitesi çalışır alet sayısından türetilir; arızada üye başka alete taşınır ---
        d.Test("Kapasite çalışır alet sayısından hesaplanır; arızada üye boş alete taşınır, yer yoksa krediyle bekleme listesine alınır", app =>
        {
            var c = Hazirla(app);
            var (salon, _) = SalonYap(app, 3);
            // The session is 20 days out, so cancellation timing rules play no part in this
            // scenario.
            var seans = Seans(app, c, salon, TurkishFormat.TarihEkle(TurkishFormat.Bugun(), 20), "07:00");
            var s1 = app.Bul("ders_seans", seans);
            // With three working reformers, capacity is expected to be 3 rather than the class
            // default of 8, which shows that equipment count caps the class size.
            app.Dogrula(s1.Tam("kapasite") == 3L, "Kontenjan 8 olsa da çalışır 3 reformer var; kapasite 3 olmalı, bulunan: " + s1.Metin("kapasite"));
            var u1 = UyeYap(app, c.Paket);
            var u2 = UyeYap(app, c.Paket);
            var r1 = Rez(app, seans, u1);
            var r2 = Rez(app, seans, u2);
            var alet1 = app.Bul("rezervasyon", r1).Tam("alet_id");
            // The alet1 > 0 check also makes sure the first reservation got equipment at all,
            // before comparing it with the second member's reformer.
            app.Dogrula(alet1 > 0 && alet1 != app.Bul("rezervasyon", r2).Tam("alet_id"), "Her üyeye ayrı alet atanmalı.");

            // Birinin aletini arızaya al → o üye boş alete taşınmalı
            app.Kaydet("alet", new Kayit { ["durum"] = "arizali" }, id: alet1, secenek: Sessiz);
            // The reservation is read again after the equipment update, because the move to
            // another reformer is expected to happen as a side effect of saving the alet.
            var rA = app.Bul("rezervasyon", r1);
            app.Dogrula(rA.Metin("durum") == "rezerve" && rA.Tam("alet_id") > 0 && rA.Tam("alet_id") != alet1, "Arızada üye boş alete taşınmalı; durum: " + rA.Metin("durum") + ", alet: " + rA.Metin("alet_id"));
            // Capacity drops from 3 to 2 when one of the three reformers becomes arizali.
            app.Dogrula(app.Bul("ders_seans", seans).Tam("kapasite") == 2, "Bir alet arızalanınca kapasite 2 olmalı.");

            // Taşındığı alet de bakıma girince yer kalmaz → kredi iadesiyle bekleme listesi
            app.Kaydet("alet", new Kayit { ["durum"] = "bakimda" }, id: rA.Tam("alet_id"), secenek: Sessiz);
            var rB = app.Bul("rezervasyon", r1);
            // The displaced member is expected at waitlist position 0, ahead of position 1, which
            // normal waitlist entries receive in the next test. The member's credit should be
            // refunded.
            app.Dogrula(rB.Metin("durum") == "bekleme" && rB.Metin("kredi_durumu") == "iade" && rB.Tam("bekleme_sirasi") == 0,
                "Boş alet kalmayınca üye kredisi iade edilip bekleme listesinin başına alınmalı; durum: " + rB.Metin("durum") + "/" + rB.Metin("kredi_durumu"));
            var s2 = app.Bul("ders_seans", seans);
            // Traced: 3 reformers minus 2 out of service gives capacity 1, the second member fills
            // it, and the displaced member is the one waiting.
            app.Dogrula(s2.Tam("kapasite") == 1 && s2.Tam("dolu_sayisi") == 1 && s2.Tam("bekleyen_sayisi") == 1,
                "Kapasite 1, dolu 1, bekleme 1 olmalı; bulunan " + s2.Metin("kapasite") + "/" + s2.Metin("dolu_sayisi") + "/" + s2.Metin("bekleyen_sayisi"));
            var uy1 = UyelikBul(app, u1);
            // kalan_seans should be back to the full 8 and rezerve_seans 0. This shows the blocked
            // credit was released, not consumed.
            app.Dogrula(uy1.Ondalik("rezerve_seans") == 0m && uy1.Ondalik("kalan_seans") == 8m, "Bekleme listesine alınan üyenin kredisi bloke kalmamalı; kalan: " + uy1.Metin("kalan_seans"));
        });

        // --- Bekleme listesi ve sıradan otomatik yükseltme ---
        d.Test("Dolu seansta bekleme listesi; iptalde kredi iade edilir ve sıradaki üye otomatik rezerve olur", app =>
        {
            var c = Hazirla(app);
            // Two reformers give capacity 2, so the third reservation must overflow.
            var (salon, _) = SalonYap(app, 2); // 2 alet → kapasite 2
            var seans = Seans(app, c, salon, TurkishFormat.TarihEkle(TurkishFormat.Bugun(), 21), "07:00");
            var u1 = UyeYap(app, c.Paket);
            var u2 = UyeYap(app, c.Paket);
            var u3 = UyeYap(app, c.Paket);
            var r1 = Rez(app, seans, u1);
            Rez(app, seans, u2);
            var r3 = Rez(app, seans, u3);
            var rb = app.Bul("rezervasyon", r3);
            // A normal waitlist entry starts at position 1 and holds no credit (kredi_durumu
            // "yok"), unlike the displaced member in the first test.
            app.Dogrula(rb.Metin("durum") == "bekleme" && rb.Tam("bekleme_sirasi") == 1 && rb.Metin("kredi_durumu") == "yok",
                "Dolu seansta üçüncü üye bekleme listesine 1. sıradan, kredisiz girmeli; durum: " + rb.Metin("durum"));
            var bekleyenUyelik = UyelikBul(app, u3);
            app.Dogrula(bekleyenUyelik.Ondalik("rezerve_seans") == 0m, "Bekleyen üyenin kredisi bloke edilmemeli.");

            // İlk üye iptal eder → yer açılır; bekleyen üye otomatik rezerve edilir
            app.Kaydet("rezervasyon", new Kayit { ["durum"] = "iptal" }, id: r1, secenek: Sessiz);
            var ri = app.Bul("rezervasyon", r1);
            // The session is 21 days away, so this cancel falls outside the late-cancel window and
            // the credit comes back.
            app.Dogrula(ri.Metin("durum") == "iptal" && ri.Metin("kredi_durumu") == "iade", "21 gün önce yapılan iptal ücretsiz olmalı (kredi iade); bulunan: " + ri.Metin("durum") + "/" + ri.Metin("kredi_durumu"));
            rb = app.Bul("rezervasyon", r3);
            // Freeing the seat is expected to promote the waiting member in the same save,
            // including reformer assignment and blocking one credit.
            app.Dogrula(rb.Metin("durum") == "rezerve" && rb.Metin("kredi_durumu") == "bloke" && rb.Tam("alet_id") > 0,
                "Yer açılınca bekleyen üye otomatik rezerve edilmeli ve alet atanmalı; durum: " + rb.Metin("durum"));
            var s3 = app.Bul("ders_seans", seans);
            app.Dogrula(s3.Tam("dolu_sayisi") == 2 && s3.Tam("bekleyen_sayisi") == 0, "Seans 2 dolu, 0 bekleme olmalı.");
            // The canceller has all 8 sessions left, while the promoted member now has exactly 1
            // session blocked.
            app.Dogrula(UyelikBul(app, u1).Ondalik("kalan_seans") == 8m && UyelikBul(app, u3).Ondalik("rezerve_seans") == 1m,
                "İptal eden üyenin kredisi iade, yükseltilen üyenin 1 kredisi bloke olmalı.");
        });

        // --- Geç iptal: ücretsiz hak bir kez iade eder, sonraki geç iptalde kredi yanar ---
        d.Test("Geç iptal: aylık ücretsiz hak bir kez iade eder, sonraki geç iptalde kredi yanar", app =>
        {
            var c = Hazirla(app);
            var (salon, _) = SalonYap(app, 3);
            var uye = UyeYap(app, c.Paket);

            // 3 ve 5 saat sonra başlayan iki ayrı seans rezerve edilip iptal edilir
            var rz = new List<Kayit>();
            // The sessions start 3 and 5 hours from SessionRules.Simdi, so both cancels count as
            // late. Date and time come from the shifted moment, so a session that crosses midnight
            // still gets the right date.
            foreach (var saat in new[] { 3, 5 })
            {
                var s = SessionRules.Simdi().AddHours(saat);
                var seans = Seans(app, c, salon, s.ToString("yyyy-MM-dd", Inv), s.ToString("HH:mm", Inv));
                var r = Rez(app, seans, uye);
                // The test saves iptal, and the assertions below expect the app to reclassify it
                // as gec_iptal because of the timing.
                app.Kaydet("rezervasyon", new Kayit { ["durum"] = "iptal" }, id: r, secenek: Sessiz);
                rz.Add(app.Bul("rezervasyon", r));
            }
            // The first late cancel uses the package's single monthly free late cancel
            // (aylik_ucretsiz_gec_iptal 1), so the credit is refunded.
            app.Dogrula(rz[0].Metin("durum") == "gec_iptal" && rz[0].Metin("kredi_durumu") == "iade" && rz[0].Tam("ucretsiz_gec_iptal") == 1,
                "İlk geç iptal aylık ücretsiz haktan karşılanmalı; bulunan: " + rz[0].Metin("durum") + "/" + rz[0].Metin("kredi_durumu"));
            app.Dogrula(rz[1].Metin("durum") == "gec_iptal" && rz[1].Metin("kredi_durumu") == "yandi" && rz[1].Tam("ucretsiz_gec_iptal") == 0,
                "İkinci geç iptalde kredi yanmalı; bulunan: " + rz[1].Metin("durum") + "/" + rz[1].Metin("kredi_durumu"));
            var uy = UyelikBul(app, uye);
            // Traced: 8 sessions, the first late cancel is refunded, the second is burned, which
            // leaves 1 burned and 7 remaining.
            app.Dogrula(uy.Ondalik("yanan_seans") == 1m && uy.Ondalik("kalan_seans") == 7m,
                "Pakette 1 yanan seans ve 7 kalan olmalı; bulunan yanan " + uy.Metin("yanan_seans") + ", kalan " + uy.Metin("kalan_seans"));

            // Yöneticinin geç iptali geçersiz sayması: kredi geri dönmeli
            app.Kaydet("rezervasyon", new Kayit { ["durum"] = "iptal" }, id: rz[1].Id, secenek: Sessiz);
            app.Dogrula(UyelikBul(app, uye).Ondalik("kalan_seans") == 8m, "Yönetici geç iptal yanmasını geri alınca seans iade edilmeli.");
        });

        // --- Üye seviyesi, hamilelik ön koşulu ve dondurma hakkı ---
        d.Test("Seviye ve hamilelik ön koşulu; dondurma hakkı aşılamaz", app =>
        {
            // The class type becomes ileri level, and the package gets an explicit null
            // gecerli_kategoriler, which Birlestir writes over the default record.
            var c = Hazirla(app, new Kayit { ["seviye"] = "ileri" }, new Kayit { ["gecerli_kategoriler"] = null });
            var (salon, _) = SalonYap(app, 3);
            var seans = Seans(app, c, salon, TurkishFormat.TarihEkle(TurkishFormat.Bugun(), 22), "07:00");
            var uye = UyeYap(app, c.Paket); // seviye = baslangic
            var hata = false;
            // Only a Hata whose message contains "seviye" (ordinal match) counts as the expected
            // failure. If Rez succeeds, hata stays false and the assertion fails, and any other
            // exception type escapes the test.
            try { Rez(app, seans, uye); } catch (Hata e) { hata = e.Message.Contains("seviye", StringComparison.Ordinal); }
            app.Dogrula(hata, "Başlangıç seviyesindeki üye ileri derse yazılamamalı.");

            // İleri seviyeye alınınca yazılabilmeli
            app.Kaydet("uye", new Kayit { ["seviye"] = "ileri" }, id: uye, secenek: Sessiz);
            var r = Rez(app, seans, uye);
            app.Dogrula(app.Bul("rezervasyon", r).Metin("durum") == "rezerve", "Seviyesi yükseltilen üye ileri derse yazılabilmeli.");

            // Hamilelik dersine hamile işaretli üye dışında yazılamaz
            var dtHamile = app.Kaydet("ders_tipi", new Kayit
            {
                ["ad"] = "Test Hamile " + c.Ek, ["kategori"] = "hamile", ["seviye"] = "hamile", ["alet_turu"] = "reformer",
                ["sure_dk"] = 45, ["varsayilan_kapasite"] = 4, ["kredi_degeri"] = 1, ["aktif"] = 1
            }, secenek: Sessiz);
            // Uses the same date as the first session but at 09:00, on the pregnancy class type,
            // so only the pregnancy rule can reject the member, who was just promoted to ileri.
            var hSeans = Seans(app, c, salon, TurkishFormat.TarihEkle(TurkishFormat.Bugun(), 22), "09:00", dtHamile);
            var hata2 = false;
            try { Rez(app, hSeans, uye); } catch (Hata e) { hata2 = e.Message.Contains("Hamile", StringComparison.Ordinal); }
            app.Dogrula(hata2, "Hamile işaretli olmayan üye hamile pilates dersine yazılamamalı.");

            // Paketin dondurma hakkı: 10 günlük dondurma bitiş tarihini uzatır; hak aşılırsa engellenir
            var uyelik = UyelikBul(app, uye);
            var eskiBitis = uyelik.Metin("bitis_tarihi");
            // Days 30 to 39 inclusive make a 10-day freeze. This fits within the package's 14 days
            // and single freeze.
            app.Kaydet("dondurma", new Kayit
            {
                ["uyelik_id"] = uyelik.Id, ["baslangic_tarihi"] = TurkishFormat.TarihEkle(TurkishFormat.Bugun(), 30), ["bitis_tarihi"] = TurkishFormat.TarihEkle(TurkishFormat.Bugun(), 39),
                ["durum"] = "onaylandi", ["limit_disi"] = 0
            }, secenek: Sessiz);
            uyelik = app.Bul("uyelik", uyelik.Id);
            // The expected end date is the old end date plus 10 days, and dondurulan_gun should
            // record 10.
            app.Dogrula(uyelik.Metin("bitis_tarihi") == TurkishFormat.TarihEkle(eskiBitis, 10) && uyelik.Tam("dondurulan_gun") == 10,
                "Onaylı 10 günlük dondurma bitişi 10 gün uzatmalı; bulunan " + uyelik.Metin("bitis_tarihi"));
            var hata3 = false;
            try
            {
                // A second freeze (days 45 to 51, 7 days) exceeds the one-freeze allowance, and 10
                // + 7 = 17 days also exceeds 14. Any Hata counts as the expected rejection.
                app.Kaydet("dondurma", new Kayit
                {
                    ["uyelik_id"] = uyelik.Id, ["baslangic_tarihi"] = TurkishFormat.TarihEkle(TurkishFormat.Bugun(), 45), ["bitis_tarihi"] = TurkishFormat.TarihEkle(TurkishFormat.Bugun(), 51),
                    ["durum"] = "onaylandi", ["limit_disi"] = 0
                }, secenek: Sessiz);
            }
            catch (Hata) { hata3 = true; }
            app.Dogrula(hata3, "Paketin dondurma hakkını (14 gün / 1 kez) aşan dondurma engellenmeli.");
        });

        // --- Satış onayı: paket üretir, taksit planı kurar, eğitmen ücreti ve stopajı doğru hesaplanır ---
        d.Test("Satış onayında paket ve taksit planı oluşur; deneme dersi bir kez satılır; eğitmen ücreti ve stopaj doğru", app =>
        {
            // The fee type is fixed plus an amount per person above a threshold of 4 people at 150
            // each. The package gets 12 sessions for 9000.
            var c = Hazirla(app, new Kayit { ["egitmen_ucret_tipi"] = "sabit_arti_esik_ustu", ["sabit_ucret"] = 900, ["kisi_esigi"] = 4, ["kisi_ucreti"] = 150 },
                new Kayit { ["seans_adedi"] = 12, ["fiyat"] = 9000 });

            // Sabit tarihli satış: 1000 peşinat + 3 taksit, ilk taksit 31.01; sonraki vadeler ay sonuna taşınır
            var uye = app.Kaydet("uye", new Kayit { ["ad_soyad"] = "Test Aday " + c.Ek, ["telefon"] = Telefon("0544"), ["durum"] = "aday" }, secenek: Sessiz);
            // The sale's date and its first installment date both fall on a month's last day. The
            // down payment is 1000 and the remaining 8000 is split over 3 installments.
            var satis = app.Kaydet("satis", new Kayit { ["tarih"] = "2026-01-31", ["uye_id"] = uye, ["durum"] = "onaylandi", ["odeme_sekli"] = "taksit", ["pesinat"] = 1000, ["taksit_sayisi"] = 3, ["ilk_taksit_tarihi"] = "2026-01-31", ["tahsil_edildi"] = 1, ["odeme_araci"] = "kredi_karti" },
                dt: new[] { new Kayit { ["paket_id"] = c.Paket, ["miktar"] = 1, ["birim_fiyat"] = 9000, ["indirim_yuzde"] = 0, ["kdv_orani"] = 20 } }, secenek: Sessiz);
            var plan = app.Listele("tahsilat", new Kosul { ["satis_id"] = satis }, "taksit_no ASC");
            var tutarlar = plan.Select(t => SessionRules.Yuvarla(t.Ondalik("tutar"), 2)).ToList();
            // Traced: 8000 / 3 = 2666.666…, so the first two installments come to 2666.66 and the
            // last takes the remainder, 8000 − 5333.32 = 2666.68. Amounts are rounded to 2 places
            // with Yuvarla before the sequence compare.
            app.Dogrula(tutarlar.SequenceEqual(new[] { 1000m, 2666.66m, 2666.66m, 2666.68m }),
                "Plan peşinat 1000 + 2666,66 + 2666,66 + 2666,68 olmalı; bulunan: " + string.Join(" / ", tutarlar.Select(x => TurkishFormat.SayiKisa(x, 2))));
            // plan[2] is the second installment, after the down payment and the first installment.
            // It is expected on the last day of the shorter following month. The Count guard
            // avoids indexing a short plan in both the check and the message.
            app.Dogrula(plan.Count > 2 && plan[0].Metin("durum") == "odendi" && SessionRules.Gun(plan[2]["vade_tarihi"]) == "2026-02-28",
                "Peşinat ödenmiş, ikinci taksit ay sonuna (28.02) taşınmış olmalı; bulunan " + (plan.Count > 2 ? plan[2].Metin("vade_tarihi") : "—"));

            // Üye paketi ve KDV analizi
            var uyelik = app.Listele("uyelik", new Kosul { ["satis_id"] = satis }).FirstOrDefault();
            // The 9000 price includes 20% VAT, so net = 9000 / 1.2 = 7500, and 7500 / 12 sessions
            // = 625 per session. The values are compared within 0.01.
            app.Dogrula(uyelik != null && uyelik.Tam("toplam_seans") == 12 && Math.Abs(uyelik.Ondalik("net_tutar") - 7500m) < 0.01m && Math.Abs(uyelik.Ondalik("seans_birim_degeri") - 625m) < 0.01m,
                "Üye paketi 12 seans, KDV hariç 7.500 ₺, seans değeri 625 ₺ olmalı.");
            app.Dogrula(app.Bul("uye", uye).Metin("durum") == "aktif", "Paket satışı onaylanan aday aktif üye olmalı.");
            var s = app.Bul("satis", satis);
            // The VAT is 9000 − 7500 = 1500.
            app.Dogrula(Math.Abs(s.Ondalik("kdv_toplam") - 1500m) < 0.01m, "KDV dahil 9000 ₺ satışta KDV 1500 ₺ olmalı; bulunan " + s.Metin("kdv_toplam"));

            // Deneme dersi paketi: aynı telefona ikinci kez satılamamalı
            var deneme = app.Kaydet("paket", new Kayit { ["ad"] = "Test Deneme " + c.Ek, ["tur"] = "deneme_dersi", ["seans_adedi"] = 1, ["gecerlilik_gun"] = 14, ["fiyat"] = 500, ["kdv_orani"] = 20, ["aktif"] = 1 }, secenek: Sessiz);
            // The first trial-lesson sale to this member is expected to succeed. The second one
            // below must fail with a message containing "deneme".
            app.Kaydet("satis", new Kayit { ["tarih"] = TurkishFormat.Bugun(), ["uye_id"] = uye, ["durum"] = "onaylandi", ["odeme_sekli"] = "pesin" },
                dt: new[] { new Kayit { ["paket_id"] = deneme, ["miktar"] = 1, ["birim_fiyat"] = 500, ["indirim_yuzde"] = 0, ["kdv_orani"] = 20 } }, secenek: Sessiz);
            var hata = false;
            try
            {
                app.Kaydet("satis", new Kayit { ["tarih"] = TurkishFormat.Bugun(), ["uye_id"] = uye, ["durum"] = "onaylandi", ["odeme_sekli"] = "pesin" },
                    dt: new[] { new Kayit { ["paket_id"] = deneme, ["miktar"] = 1, ["birim_fiyat"] = 500, ["indirim_yuzde"] = 0, ["kdv_orani"] = 20 } }, secenek: Sessiz);
            }
            catch (Hata e) { hata = e.Message.Contains("deneme", StringComparison.Ordinal); }
            app.Dogrula(hata, "Aynı telefona ikinci deneme dersi satılamamalı.");

            // 6 katılımcı: 900 sabit + eşik üstü 2 kişi × 150 = 1200
            var seansUcret = SessionRules.SeansUcreti(app, new Kayit { ["katilan_sayisi"] = 6, ["ders_tipi_id"] = c.Dt, ["egitmen_id"] = c.Egitmen }, null);
            app.Dogrula(Math.Abs(seansUcret.Tutar - 1200m) < 0.01m, "6 katılımcılı seans ücreti 1200 ₺ olmalı; bulunan " + TurkishFormat.SayiKisa(seansUcret.Tutar, 2));

            // Hakediş: serbest meslek eğitmen %20 stopaj
            var hak = app.Kaydet("egitmen_hakedis", new Kayit { ["egitmen_id"] = c.Egitmen, ["donem_bas"] = TurkishFormat.AyBasi(), ["donem_bit"] = TurkishFormat.AySonu(), ["ders_toplami"] = seansUcret.Tutar, ["durum"] = "taslak" }, secenek: Sessiz);
            var h = app.Bul("egitmen_hakedis", hak);
            app.Dogrula(Math.Abs(h.Ondalik("stopaj_tutari") - 240m) < 0.01m && Math.Abs(h.Ondalik("net_odenecek") - 960m) < 0.01m,
                "Serbest meslek eğitmende %20 stopaj 240 ₺, net 960 ₺ olmalı; bulunan " + h.Metin("stopaj_tutari") + " / " + h.Metin("net_odenecek"));
        });
    }
}
