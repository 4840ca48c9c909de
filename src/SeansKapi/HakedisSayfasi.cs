/*
 * Builds the monthly instructor payout page for attended sessions that are not yet in any payout,
 * and exports approved payouts as an EFT spreadsheet. Ciz reads the month and instructor from the
 * page parameters, counts past sessions still missing attendance, and prices each attended session
 * through SessionRules.SeansUcreti. It then shows per-instructor tables with gross, withholding,
 * VAT and net amounts. The Calculate button writes the chosen filters back into the parameters and
 * redraws the page. Only authorised users see the button that creates draft payouts through
 * SessionRules.HakedisOlustur.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Belge;
using CY.Veri;
using static CY.Arayuz.Ui;
using static SeansKapi.SessionRules;

namespace SeansKapi;

public static class HakedisSayfasi
{
    static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        // The month arrives as a yyyy-MM string; anything else falls back to the previous month.
        // Today minus (Day - 1) days gives the first of the current month, and one month back from
        // that gives the default.
        string ay = Metin(b.Al("ay")); // yyyy-MM
        if (!System.Text.RegularExpressions.Regex.IsMatch(ay, @"^\d{4}-\d{2}$"))
            ay = Saat.Bugun.AddDays(1 - Saat.Bugun.Day).AddMonths(-1).ToString("yyyy-MM", Inv);
        string bas = ay + "-01";
        // If the start date cannot be parsed, today is used as the base for the period end.
        DateTime donem = Cevir.Tarih(bas) ?? Saat.Bugun;
        // Going to the first of the next month and stepping back one day gives the month's last
        // day, for example the 30th in a 30-day month.
        string bit = donem.AddMonths(1).AddDays(-1).ToString("yyyy-MM-dd", Inv);
        // Zero means no instructor filter, so all instructors are included.
        long egitmenSecim = Cevir.SayisalMi(b.Al("egitmen")) ? Cevir.Tam(b.Al("egitmen")) : 0;

        var egitmenler = app.Listele("egitmen", new Kosul(), siralama: "ad_soyad ASC");

        var aylar = new List<SecimOgesi>();
        var simdi = Saat.Bugun.AddDays(1 - Saat.Bugun.Day);
        // Offers the current month and the eleven before it, newest first.
        for (int i = 0; i < 12; i++)
        {
            var d = simdi.AddMonths(-i);
            aylar.Add(new SecimOgesi(d.ToString("yyyy-MM", Inv), TurkishFormat.AyAdi(d.Month) + " " + d.Year.ToString(Inv)));
        }
        var ayGor = Ui.Secim("Dönem", aylar, ay);
        ayGor.Width = 200;
        var egGor = Ui.Secim("Eğitmen", egitmenler.Select(e => new SecimOgesi(e.Id.ToString(Inv), e.Metin("ad_soyad"))),
            egitmenSecim > 0 ? egitmenSecim.ToString(Inv) : null, "Tüm eğitmenler");
        egGor.Width = 220;
        // Clicking stores both selections in the page parameters and reloads, so Ciz runs again
        // with the new filters.
        var hesapla = Ui.Buton("Hesapla", "ikincil", "hesap", () =>
        {
            b.Parametreler["ay"] = ayGor.SeciliDeger;
            b.Parametreler["egitmen"] = egGor.SeciliDeger;
            b.Yenile();
        });
        hesapla.VerticalAlignment = VerticalAlignment.Bottom;
        var satir = Ui.Yatay(12, ayGor, egGor, hesapla);
        satir.HorizontalAlignment = HorizontalAlignment.Left;
        var ust = Ui.Dikey(16, Ui.Kart(satir));

        // Henüz hakedişe girmemiş, yoklaması alınmış seanslar.
        var kosul = new Kosul { ["durum"] = "yapildi", ["hakedis_id"] = null, ["tarih >="] = bas, ["tarih <="] = bit };

        // Yoklaması alınmamış, geçmiş seanslar uyarı olarak gösterilir.
        var dunu = TurkishFormat.TarihEkle(TurkishFormat.Bugun(), -1, "day"); // bugünkü seanslar sayılmaz
        // Picks the earlier of the period end and yesterday as the cutoff. A past month is then
        // checked in full, while the current month stops before today.
        var eksik = new Kosul
        {
            ["durum"] = "planli",
            ["tarih >="] = bas,
            ["tarih <="] = string.CompareOrdinal(bit, dunu) < 0 ? bit : dunu
        };
        // The instructor filter goes on both queries, so the warning count matches the sessions
        // being priced.
        if (egitmenSecim > 0) { kosul["egitmen_id"] = egitmenSecim; eksik["egitmen_id"] = egitmenSecim; }
        int eksikSayi = app.Say("ders_seans", eksik);
        if (eksikSayi > 0)
        {
            var git = Ui.Buton("Yoklaması alınmamış seanslar", "hayalet", "liste",
                () => Gezgin.Liste("ders_seans", new { durum = "planli" }));
            git.HorizontalAlignment = HorizontalAlignment.Left;
            ust.Children.Add(Ui.Dikey(8,
                Ui.Uyari("Dönemde yoklaması alınmamış " + eksikSayi + " geçmiş seans var; bunlar hakedişe girmez. Önce seans masasından yoklamayı tamamlayın.", "hata"),
                git));
        }

        var sayfa = new SayfaIcerigi(ust)
        {
            AltBaslik = TurkishFormat.TarihBicim(bas) + " – " + TurkishFormat.TarihBicim(bit)
        };
        // Added before the empty check, so the export is available even when the month has nothing
        // to price.
        var indir = Ui.Buton("EFT listesi (Excel)", "hayalet", "indir", () => EftListesi(app), "Onaylanmış, ödenmemiş hakedişler");
        sayfa.Aksiyonlar.Add(indir);

        // Sorting by instructor, then date and start time, fixes the order of the groups and of
        // the rows inside each table.
        var seanslar = app.Listele("ders_seans", kosul, siralama: "egitmen_id ASC, tarih ASC, baslangic_saati ASC");
        if (seanslar.Count == 0)
        {
            ust.Children.Add(Ui.Kart(Ui.Bos("Bu dönemde hakedişe girmemiş, yoklaması alınmış seans yok.", "hesap")));
            // With no sessions, the page has no summary, tables or create button, only the header
            // card and any warning.
            return sayfa;
        }

        var gruplar = seanslar.GroupBy(s => s.Tam("egitmen_id")).ToList();
        decimal genelToplam = 0;
        var kartlar = new List<UIElement>();
        foreach (var grup in gruplar)
        {
            // A missing instructor record leaves eg null. The card title then falls back to "#"
            // plus the id, and no withholding is applied.
            var eg = app.Bul("egitmen", grup.Key);
            var satirlar = new List<object[]>();
            decimal egToplam = 0;
            foreach (var s in grup)
            {
                // Each session is priced on its own. The result gives the amount, the attendee
                // count and the rule text shown in the row.
                var sonuc = SessionRules.SeansUcreti(app, s, null, eg);
                egToplam += sonuc.Tutar;
                satirlar.Add(new object[]
                {
                    TurkishFormat.TarihBicim(s["tarih"]) + " " + SaatMetni(s["baslangic_saati"]),
                    app.GorunumAdi("ders_tipi", s.Tam("ders_tipi_id")),
                    sonuc.Katilimci + " / " + s.Tam("kapasite"),
                    sonuc.Kural,
                    Ui.Kalin(TurkishFormat.ParaBicim(sonuc.Tutar))
                });
            }
            genelToplam += egToplam;

            bool serbest = eg?.Metin("calisma_tipi") == "serbest_meslek";
            // A missing or empty rate defaults to 20. For gross 1000 at rate 20, withholding is
            // 200.
            decimal oran = eg == null || Cevir.NullVeyaBos(eg["stopaj_orani"]) ? 20m : eg.Ondalik("stopaj_orani");
            decimal stopaj = serbest ? Yuvarla(egToplam * oran / 100m) : 0;
            // VAT applies only to self-employed instructors marked as VAT liable. It is 20% of
            // gross, so 1000 gives 200, and net is 1000 - 200 + 200 = 1000.
            decimal kdv = serbest && eg != null && !eg.Bos("kdv_mukellefi") ? Yuvarla(egToplam * 0.20m) : 0;
            var dip = Ui.ZenginYazi(
                app.Goster("egitmen", "calisma_tipi", eg?["calisma_tipi"]) + " · Brüt " + TurkishFormat.ParaBicim(egToplam)
                    + (serbest ? " · Stopaj " + TurkishFormat.ParaBicim(stopaj) + (kdv != 0 ? " · KDV " + TurkishFormat.ParaBicim(kdv) : "") : "") + " · ",
                ("Net " + TurkishFormat.ParaBicim(egToplam - stopaj + kdv), true));
            dip.FontSize = 12.5;
            dip.Margin = new Thickness(12, 0, 12, 12);

            var tablo = Ui.Tablo(new[]
            {
                new TabloSutunu("Seans", false, "Auto"),
                new TabloSutunu("Ders", false, "2*", 120),
                new TabloSutunu("Katılımcı", true, "Auto"),
                new TabloSutunu("Kural", false, "3*", 180),
                new TabloSutunu("Tutar", true, "Auto")
            }, satirlar, dipnot: new object[] { "", "", "", Ui.Kalin("Toplam"), Ui.Kalin(TurkishFormat.ParaBicim(egToplam)) });
            kartlar.Add(Ui.Kart(Ui.Dikey(8, tablo, dip),
                (eg?.MetinVeyaNull("ad_soyad") ?? ("#" + grup.Key)) + " — " + grup.Count() + " seans"));
        }

        // The summary grid is added after the optional warning and before the instructor cards.
        // Its total is gross, before withholding and VAT.
        ust.Children.Add(Ui.Izgara(new[]
        {
            Ui.Istatistik("Eğitmen", gruplar.Count.ToString(TurkishFormat.Kultur), "kullanici", "mor"),
            Ui.Istatistik("Seans", seanslar.Count.ToString(TurkishFormat.Kultur), "takvim", "mavi"),
            Ui.Istatistik("Toplam ders ücreti", TurkishFormat.ParaBicim(genelToplam), "hesap", "yesil", "Stopaj / KDV öncesi")
        }, 3));
        foreach (var k in kartlar) ust.Children.Add(k);

        UIElement islem;
        // Authorisation is checked here to decide what to render and again inside the click
        // handler before anything is written.
        if (SessionRules.Yetkili(app))
        {
            var olustur = Ui.Buton("Taslak hakediş oluştur", "ana", "onay", () =>
            {
                if (!SessionRules.Yetkili(app)) { app.Bildir("hata", "Hakedişi yalnızca yönetici oluşturur; muhasebe rolü salt okunurdur."); return; }
                int n = 0;
                // Stops without a message of its own when the operation fails inside Dene. A null
                // instructor creates payouts for every instructor in the period.
                if (!KayitIslemleri.Dene(app, () => n = SessionRules.HakedisOlustur(app, bas, bit, egitmenSecim > 0 ? egitmenSecim : null))) return;
                app.Bildir(n > 0 ? "basari" : "uyari", n > 0 ? n + " eğitmen için taslak hakediş oluşturuldu. Kontrol edip onaylayın." : "Hakedişe girecek seans bulunamadı.");
                // Both the payout table and the session table are announced, since creating
                // payouts touches the sessions queried above.
                KayitIslemleri.Duyur("egitmen_hakedis");
                KayitIslemleri.Duyur("ders_seans");
                // On success the view moves to the draft payout list; otherwise the page reloads.
                if (n > 0) Gezgin.Liste("egitmen_hakedis", new { durum = "taslak" }); else b.Yenile();
            });
            olustur.HorizontalAlignment = HorizontalAlignment.Left;
            islem = olustur;
        }
        else
        {
            islem = Ui.Uyari("Hakediş oluşturma yöneticiye açıktır.", "bilgi");
        }
        ust.Children.Add(Ui.Kart(Ui.Dikey(10, islem,
            Ui.Ipucu("Katılımcı = yoklamada \"katıldı\" işaretlenen üye. Ücret kuralı ders tipinden, \"Eğitmene özel ücret\" işaretli eğitmende eğitmen kartından alınır. Serbest meslek eğitmende stopaj eğitmen kartındaki orandan, KDV mükellefiyse %20 KDV ile hesaplanır. Hakedişe giren seansın yoklaması değiştirilemez.")), "Onay"));
        return sayfa;
    }

    /// <summary>
    /// Exports one row per approved payout, sorted by instructor and payout id. The amounts come
    /// from the stored payout record and are not recalculated. A missing instructor gives empty
    /// name and IBAN cells.
    /// </summary>
    public static void EftListesi(Uygulama app)
    {
        string[] basliklar = { "Hakediş no", "Eğitmen", "IBAN", "Çalışma tipi", "Dönem", "Brüt", "Stopaj", "KDV", "Net ödenecek", "Açıklama" };
        var satirlar = new List<IReadOnlyList<object?>>();
        foreach (var h in app.Listele("egitmen_hakedis", new Kosul { ["durum"] = "onaylandi" }, siralama: "egitmen_id ASC, id ASC"))
        {
            var eg = app.Bul("egitmen", h.Tam("egitmen_id"));
            satirlar.Add(new object?[]
            {
                h.Metin("hakedis_no"), eg?.Metin("ad_soyad") ?? "", eg?.Metin("iban") ?? "",
                app.Goster("egitmen", "calisma_tipi", eg?["calisma_tipi"]),
                TurkishFormat.TarihBicim(h["donem_bas"]) + " – " + TurkishFormat.TarihBicim(h["donem_bit"]),
                h.Ondalik("brut_tutar"), h.Ondalik("stopaj_tutari"), h.Ondalik("kdv_tutari"), h.Ondalik("net_odenecek"),
                "Ders ücreti " + h.Metin("hakedis_no")
            });
        }
        // With no rows, the user gets a notice and no file is produced.
        if (satirlar.Count == 0) { app.Bildir("bilgi", "Ödeme bekleyen onaylı hakediş yok."); return; }
        // The file name carries today's date, so each day's export gets its own name.
        DisaAktar.Tablo(app, "eft-listesi-" + TurkishFormat.Bugun(), "EFT listesi", basliklar, satirlar);
    }
}
