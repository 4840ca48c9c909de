/*
 * Builds two report pages as WPF element trees: a per-package deferred-revenue report and a
 * per-member aging table of open collections. The deferred-revenue report reads its period from
 * the page context's "bas" and "bit" parameters. It gathers one Grup per package across three
 * queries, then sums the groups into summary cards, a table and a totals row. Its period picker
 * writes new dates back into those parameters and refreshes the page. Dates are "yyyy-MM-dd"
 * strings, so ordinal comparison orders them by date.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Veri;
using static SeansKapi.SkArayuz;

namespace SeansKapi;

/// <summary>
/// Ertelenmiş gelir (IFRS 15): açık seans paketlerinde kalan hak × seans birim değeri + süreli üyelikte kalan gün × günlük değer.
/// Not: bu bir yönetim raporudur, muhasebe kaydı yerine geçmez.
/// </summary>
public static class SkRaporlar
{
    /// <summary>
    /// Invariant culture keeps "yyyy-MM-dd" output fixed whatever the UI culture is, which the
    /// ordinal date comparisons below depend on.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static object ErtelenmisGelir(Uygulama app, SayfaBaglami b)
    {
        if (!app.Kimlik.RolIzinli(new[] { "muhasebe" })) return Ui.Uyari("Bu rapor yalnızca yönetici ve muhasebe rolüne açıktır.");
        // When parsing yields null, the period start falls back to AyBasi and the end, on the next
        // line, to AySonu.
        var basGun = TurkishFormat.TarihCoz(SessionRules.Metin(b.Al("bas")))?.ToString("yyyy-MM-dd", Inv) ?? TurkishFormat.AyBasi();
        var bitGun = TurkishFormat.TarihCoz(SessionRules.Metin(b.Al("bit")))?.ToString("yyyy-MM-dd", Inv) ?? TurkishFormat.AySonu();
        var bugun = TurkishFormat.Bugun();

        var gruplar = new Dictionary<long, Grup>();
        // Returns the package's accumulator, creating and storing it on first use, so all three
        // passes add into the same Grup per package id.
        Grup G(long pid) => gruplar.TryGetValue(pid, out var g) ? g : gruplar[pid] = new Grup();

        // Ertelenmiş çekirdeği (toplam) ve paket kırılımı
        foreach (var u in app.Listele("uyelik", new Kosul { ["durum"] = new[] { "aktif", "beklemede", "donduruldu" } }))
        {
            // Only this pass increments Adet, so a package seen only in later passes shows 0 open
            // packages.
            var pid = u.Tam("paket_id"); var grup = G(pid);
            grup.Adet++;
            if (u.Tam("toplam_seans") > 0)
            {
                // Remaining sessions are total minus used minus burned, floored at zero; for
                // example 10 − 7 − 4 gives 0, not −1, so over-consumption adds no negative
                // deferral.
                var kalan = Math.Max(0m, u.Ondalik("toplam_seans") - u.Ondalik("kullanilan_seans") - u.Ondalik("yanan_seans"));
                grup.Kalan += kalan; grup.Ertelenmis += kalan * u.Ondalik("seans_birim_degeri");
            }
            else
            {
                // Süreli üyelikte kalan gün × günlük değer
                var dayanak = string.CompareOrdinal(bugun, u.Metin("baslangic_tarihi")) >= 0 ? bugun : u.Metin("baslangic_tarihi");
                // The +1 counts the end date itself. An expired membership gives a negative
                // difference and is clamped to 0 days.
                var gun = Math.Max(0, SessionRules.GunArasi(dayanak, u.Metin("bitis_tarihi")) + 1);
                // Multiplying before dividing keeps decimal precision; Max(1, …) avoids division
                // by zero. For example, 30 days × 3000 / 90 validity days gives 1000.
                grup.Ertelenmis += gun * u.Ondalik("net_tutar") / Math.Max(1, u.Tam("gecerlilik_gun"));
            }
        }

        // Dönem içinde tanınan (kullanılan) ve yanan seans gelirleri
        foreach (var s in app.Db.Satirlar("SELECT r.`kredi`, r.`kredi_durumu`, u.`seans_birim_degeri`, u.`paket_id` FROM `rezervasyon` r JOIN `uyelik` u ON u.`id` = r.`uyelik_id` WHERE r.`kredi_durumu` IN ('kullanildi','yandi') AND r.`seans_tarihi` >= ? AND r.`seans_tarihi` <= ?",
            basGun, bitGun))
        {
            // Recognized value is credit × the owning membership's unit value, counted only for
            // reservations dated inside the period.
            var grup = G(s.Tam("paket_id"));
            var deger = s.Ondalik("kredi") * s.Ondalik("seans_birim_degeri");
            // Only "yandi" rows go to the burned totals. The query admits just "kullanildi"
            // otherwise, so the else branch is the used case.
            if (s.Metin("kredi_durumu") == "yandi") { grup.Yanan += deger; grup.YananSeans += s.Ondalik("kredi"); }
            else { grup.Kullanilan += deger; grup.Seans += s.Ondalik("kredi"); }
        }
        // Süreli üyelik geliri: dönemle çakışan göreli kısım
        foreach (var u in app.Db.Satirlar("SELECT `paket_id`, `baslangic_tarihi`, `bitis_tarihi`, `net_tutar`, `gecerlilik_gun` FROM `uyelik` WHERE `toplam_seans` = 0 AND `durum` != 'iptal' AND `baslangic_tarihi` <= ? AND `bitis_tarihi` >= ?", bitGun, basGun))
        {
            // Overlap start is the later of the period start and the membership start. The end is
            // the earliest of the period end, today and the membership end, so future days are not
            // recognized.
            var ilkGun = new[] { basGun, SessionRules.Gun(u["baslangic_tarihi"]) }.Max(StringComparer.Ordinal);
            var sonGun = new[] { bitGun, bugun, SessionRules.Gun(u["bitis_tarihi"]) }.Min(StringComparer.Ordinal);
            // Empty overlaps are skipped, for example a membership starting after today.
            if (string.CompareOrdinal(sonGun, ilkGun) < 0) continue;
            // Overlap days × daily value, capped at the net amount. For example, net 900, validity
            // 30 and 10 overlap days give 300. This adds to Kullanilan but not to Seans.
            G(u.Tam("paket_id")).Kullanilan += Math.Min(u.Ondalik("net_tutar"), (SessionRules.GunArasi(ilkGun, sonGun) + 1) * u.Ondalik("net_tutar") / Math.Max(1, u.Tam("gecerlilik_gun")));
        }

        var satirlar = new List<object[]>();
        decimal ert = 0, kulToplam = 0, yananToplam = 0, kalanToplam = 0, yananSeansToplam = 0;
        foreach (var (pid, grup) in gruplar)
        {
            ert += grup.Ertelenmis; kulToplam += grup.Kullanilan; yananToplam += grup.Yanan; kalanToplam += grup.Kalan; yananSeansToplam += grup.YananSeans;
            // Used plus burned revenue is divided by attended sessions only. For example, (800 +
            // 200) / 10 gives 100. With no attended sessions the value is 0 and shows as "—".
            // Time-based revenue in Kullanilan also enters the numerator.
            var seansBasi = grup.Seans > 0 ? (grup.Kullanilan + grup.Yanan) / grup.Seans : 0m;
            satirlar.Add(new object[] {
                app.GorunumAdi("paket", pid), grup.Adet.ToString(TurkishFormat.Kultur), TurkishFormat.SayiKisa(grup.Kalan),
                TurkishFormat.ParaBicim(grup.Ertelenmis), TurkishFormat.ParaBicim(grup.Kullanilan), TurkishFormat.SayiKisa(grup.YananSeans), TurkishFormat.ParaBicim(grup.Yanan),
                seansBasi > 0 ? TurkishFormat.ParaBicim(seansBasi) : "—",
            });
        }
        var ozet = Ui.DengeliIzgara(new UIElement[] {
            Ui.Istatistik("Ertelenmiş gelir", TurkishFormat.ParaBicim(ert), "arsiv", "mor", "Kullanılmamış seans / gün (KDV hariç)"),
            Ui.Istatistik("Dönemde tanınan", TurkishFormat.ParaBicim(kulToplam + yananToplam), "para", "yesil", $"{TurkishFormat.TarihBicim(basGun)} – {TurkishFormat.TarihBicim(bitGun)}"),
            Ui.Istatistik("Yanan seans geliri", TurkishFormat.ParaBicim(yananToplam), "alev", "kirmizi", $"{TurkishFormat.SayiKisa(yananSeansToplam)} seans (geç iptal / gelmeme)"),
            Ui.Istatistik("Kullanılmamış seans", TurkishFormat.SayiKisa(kalanToplam), "kart", "mavi"),
        });
        return Ui.Dikey(16, DonemSecici(b, basGun, bitGun), ozet,
            Ui.Kart(Ui.Tablo(new[] { new TabloSutunu("Paket", false, "2*", 150), new TabloSutunu("Açık paket", true),
                    new TabloSutunu("Kalan seans", true), new TabloSutunu("Ertelenmiş gelir", true), new TabloSutunu("Dönemde kullanılan", true),
                    new TabloSutunu("Yanan seans", true), new TabloSutunu("Yanan gelir", true), new TabloSutunu("Gerçek seans başı gelir", true) }, satirlar,
                new object[] { Ui.Kalin("Toplam"), "", TurkishFormat.SayiKisa(kalanToplam), Ui.Kalin(TurkishFormat.ParaBicim(ert)), TurkishFormat.ParaBicim(kulToplam), TurkishFormat.SayiKisa(yananSeansToplam), TurkishFormat.ParaBicim(yananToplam), "" },
                bos: "Açık paket yok."), "Paket türüne göre"),
            Ui.Ipucu("Yönetim raporudur, muhasebe kaydı yerine geçmez. Seans paketinde seans birim değeri = KDV hariç satış payı / seans hakkı (telafi seansları ücretsizdir). Süreli üyelikte kalan gün × günlük değer. Gerçek seans başı gelir = (kullanılan + yanan seans geliri) / katılınan seans."));
    }

    /// <summary>
    /// Two date pickers and an Apply button. An empty picker writes null, which makes the report
    /// fall back to the current month on rebuild.
    /// </summary>
    private static UIElement DonemSecici(SayfaBaglami b, string bas, string bit)
    {
        var basG = Ui.Tarih("Dönem başı", Cevir.Tarih(bas));
        var bitG = Ui.Tarih("Dönem sonu", Cevir.Tarih(bit));
        basG.Width = bitG.Width = 170;
        var uygula = Ui.Buton("Uygula", "ikincil", "filtre", () =>
        {
            b.Parametreler["bas"] = basG.Deger?.ToString("yyyy-MM-dd", Inv);
            b.Parametreler["bit"] = bitG.Deger?.ToString("yyyy-MM-dd", Inv);
            // Yenile rebuilds the page, so ErtelenmisGelir runs again with the new parameters.
            b.Yenile();
        });
        uygula.VerticalAlignment = VerticalAlignment.Bottom;
        var satir = Ui.Yatay(10, basG, bitG, uygula);
        satir.HorizontalAlignment = HorizontalAlignment.Left;
        return satir;
    }

    /// <summary>Borç yaşlandırma: açık tahsilatlar üye ve vade aralığına göre.</summary>
    public static object BorcYaslandirma(Uygulama app, SayfaBaglami b)
    {
        if (SessionRules.EgitmenMi(app)) return Ui.Uyari("Bu rapor eğitmen rolüne kapalıdır.");
        var bugun = TurkishFormat.Bugun();
        // The order of this array fixes the order of the bucket columns, row cells and footer
        // totals.
        var options = new (string Key, string Ad)[] { ("vadesi_gelmemis", "Vadesi gelmemiş"), ("g1_7", "1–7 gün"), ("g8_30", "8–30 gün"), ("g31_60", "31–60 gün"), ("g60", "60+ gün") };
        var kovalar = new Dictionary<long, Dictionary<string, decimal>>(); // üye → vadeye göre açık
        // Only rows with an outstanding balance are read; COALESCE treats a null paid amount as 0.
        foreach (var s in app.Db.Satirlar("SELECT `uye_id`, `vade_tarihi`, `tutar`, `odenen_tutar` FROM `tahsilat` WHERE `durum` != 'iptal' AND `tutar` > COALESCE(`odenen_tutar`,0)"))
        {
            var acik = s.Ondalik("tutar") - s.Ondalik("odenen_tutar");
            var gun = SessionRules.GunArasi(SessionRules.Gun(s["vade_tarihi"]), bugun);
            // Days past due pick the bucket: 0 or less is not yet due, 8 gives "g8_30", 60 gives
            // "g31_60" and 61 gives "g60".
            var kova = gun <= 0 ? "vadesi_gelmemis" : gun <= 7 ? "g1_7" : gun <= 30 ? "g8_30" : gun <= 60 ? "g31_60" : "g60";
            var uid = s.Tam("uye_id");
            if (!kovalar.TryGetValue(uid, out var h)) kovalar[uid] = h = new Dictionary<string, decimal>();
            h[kova] = h.GetValueOrDefault(kova) + acik;
        }
        var firma = app.Ayar("firma_adi") ?? string.Empty;
        var satirlar = new List<object[]>();
        // Starts every bucket at zero, so each column gets a footer total even when no member has
        // that bucket.
        var toplam = options.ToDictionary(x => x.Key, _ => 0m);
        foreach (var (uid, h) in kovalar)
        {
            var uye = app.Bul("uye", uid);
            // When the member is not found, the row shows "#" plus the id.
            var ad = uye?.MetinVeyaNull("ad_soyad") ?? "#" + uid;
            var satir = new List<object> { Ui.Baglanti(ad, () => Gezgin.Ac("uye", uid)) };
            decimal satirToplam = 0;
            foreach (var (k, _) in options)
            {
                // A missing bucket reads as 0 and renders as an empty cell.
                var v = h.GetValueOrDefault(k); toplam[k] += v; satirToplam += v;
                satir.Add(v > 0 ? TurkishFormat.ParaBicim(v) : "");
            }
            satir.Add(Ui.Kalin(TurkishFormat.ParaBicim(satirToplam)));
            // The reminder text carries the row total and the firm name, which is empty when the
            // setting is absent.
            satir.Add(WaButon(uye?.Metin("telefon"), $"Merhaba {uye?.Metin("ad_soyad")}, üyelik ödeme planınızda {TurkishFormat.ParaBicim(satirToplam)} açık tutar bulunuyor. Bilgilerinize. {firma}", "Hatırlat", false));
            satirlar.Add(satir.ToArray());
        }
        var sutun = new List<TabloSutunu> { new("Üye", false, "2*", 150) };
        sutun.AddRange(options.Select(x => new TabloSutunu(x.Ad, true)));
        sutun.Add(new TabloSutunu("Toplam", true));
        // An unlabeled last column holds the reminder button, matching the row's final cell.
        sutun.Add(new TabloSutunu("", false));
        var alt = new List<object> { Ui.Kalin("Toplam") };
        alt.AddRange(toplam.Values.Select(v => Ui.Kalin(TurkishFormat.ParaBicim(v))));
        alt.Add(Ui.Kalin(TurkishFormat.ParaBicim(toplam.Values.Sum())));
        alt.Add("");
        return Ui.Kart(Ui.Tablo(sutun, satirlar, alt, bos: "Açık tahsilat yok."), "Açık tutarlar (üye bazında)");
    }

    /// <summary>
    /// Per-package accumulator. Kalan and Ertelenmis hold the remaining sessions and their deferred
    /// value. Kullanilan and Yanan hold the revenue recognized in the period, and Seans and
    /// YananSeans the matching credit counts.
    /// </summary>
    private sealed class Grup
    {
        public int Adet; public decimal Kalan, Ertelenmis, Kullanilan, YananSeans, Yanan, Seans;
    }
}
