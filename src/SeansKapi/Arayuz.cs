/*
 * Builds the WPF pieces of the studio screens: session table rows, detail sections for a member, a
 * membership and a measurement, today's dashboard table and a short renewal list. Each method
 * reads records through Uygulama (Bul, Listele, or direct SQL on app.Db) and SessionRules, formats
 * values with TurkishFormat and assembles controls with Ui helpers. Navigation happens in closures
 * that call Gezgin. SeansSatiri produces cells in the same order as the SeansSutunlari columns,
 * and WaButon and JoinRow are shared by the other builders.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using CY.Arayuz;
using CY.Veri;

namespace SeansKapi;

/// <summary>Stüdyo sahneleri.</summary>
public static class SkArayuz
{
    /// <summary>Telefona hazır mesajla WhatsApp açan düğme; bağlantı kurulamazsa null.</summary>
    public static Button WaButon(string telefon, string mesaj,
        string etiket = "WhatsApp", bool yalnizSimge = false)
    {
        // An empty link means no WhatsApp target, so the method returns null; callers pass that
        // null to JoinRow or AddAction, which skip it.
        string url = SessionRules.WhatsAppLink(telefon, mesaj);
        if (url.Length == 0) return null;
        // The same captured url drives both variants; only the label/icon style differs.
        if (!yalnizSimge)
            return Ui.Buton(etiket, "hayalet", "whatsapp", delegate { Ileti.Baglanti(url); }, "WhatsApp'ta hazır mesajla aç");
        return Ui.SimgeButon("whatsapp", etiket + ": hazır mesajla aç", delegate { Ileti.Baglanti(url); });
    }

    // ------------------------------------------------------------ ortak
    /// <summary>Boş olmayan öğeleri dikeyde ortalanmış yatay bir sıraya dizer.</summary>
    public static UIElement JoinRow(params UIElement[] ogeler)
    {
        // Nulls are filtered here so callers can pass optional badges or texts inline without
        // checks; items are spaced 6 apart.
        var y = Ui.Yatay(6, ogeler.Where(o => o != null).ToArray());
        y.VerticalAlignment = VerticalAlignment.Center;
        return y;
    }

    /// <summary>Bir seans satırının sütun başına hücre değerleri.</summary>
    public static object[] SeansSatiri(Uygulama app, Kayit s, bool baglanti = true)
    {
        // The lesson type may not be found; then min stays 0, which disables the
        // minimum-participant badge, and the name cell shows "—".
        Kayit tip = app.Bul("ders_tipi", s.Tam("ders_tipi_id"));
        long min = tip?.Tam("min_katilimci") ?? 0;
        long dolu = s.Tam("dolu_sayisi"), kap = s.Tam("kapasite");
        // Badge precedence: a cancelled session shows "İptal" regardless of counts, then full
        // (only when capacity is positive), then under-minimum (only for planned sessions).
        // Example: kapasite 10, dolu 10 gives "Dolu"; a planned session with min 4 and dolu 2
        // gives "En az 4 kişi"; kapasite 0 is never full.
        UIElement rozet = s.Metin("durum") == "iptal"
            ? Ui.Rozet("İptal", "gri", compact: true)
            : kap > 0 && dolu >= kap ? Ui.Rozet("Dolu", "kirmizi", compact: true)
            : s.Metin("durum") == "planli" && min > 0 && dolu < min
                ? Ui.Rozet("En az " + min + " kişi", "turuncu", compact: true) : null;
        string ad = tip?.MetinVeyaNull("ad") ?? "—";
        // The navigation closure below uses this local id.
        long sid = s.Id;
        // With baglanti false the cell is plain text instead of a link to the session desk.
        object dersHucre = baglanti ? Ui.Baglanti(ad, () => Gezgin.Sayfa("seans-masasi", new { seans = sid })) : ad;
        var doluY = Ui.Yazi(dolu + " / " + kap, boyut: 13);
        // The waiting-list text appears only when the count is above zero; otherwise the null is
        // dropped by JoinRow.
        var hucre = JoinRow(doluY, s.Tam("bekleyen_sayisi") > 0 ? Ui.Yazi("+" + s.Tam("bekleyen_sayisi") + " bekleme", soluk: true, boyut: 11.5) : null,
            rozet);
        // Cell order must match SeansSutunlari: time range, lesson, trainer, room, occupancy.
        return new object[]
        {
            SessionRules.SaatMetni(s["baslangic_saati"]) + "–" + SessionRules.SaatMetni(s["bitis_saati"]), dersHucre,
            app.GorunumAdi("egitmen", s.Tam("egitmen_id")),
            app.GorunumAdi("salon_alan", s.Tam("salon_alan_id")), hucre,
        };
    }

    // =================================================================== pano
    // -------------------------------------------------------- üye ayrıntısı
    /// <summary>Üye ayrıntısı: aktif paket, borç, 30 günlük gelmeme,
    /// son katılım; paket listesi ve hızlı eylemler (paket satışı, rezervasyon,
    /// ölçüm, WhatsApp).</summary>
    public static UIElement UyeDetay(Kayit k, Uygulama app)
    {
        long id = k.Id;
        // Only active, pending and frozen memberships are listed, earliest end date first; the
        // "Aktif paket" card counts all three statuses.
        var paketler = app.Listele("uyelik", new Kosul { ["uye_id"] = id,
            ["durum"] = new[] { "aktif", "beklemede", "donduruldu" } }, "bitis_tarihi ASC");
        decimal borc = SessionRules.UyeBorc(app, id);
        // No-shows from the last 30 days; the cutoff is today minus 30 days and the >= makes that
        // day inclusive.
        long gelmeme = app.Db.DegerTam(
            "SELECT COUNT(*) FROM `rezervasyon` WHERE `uye_id` = ? AND `durum` = 'gelmedi' " +
            "AND `seans_tarihi` >= ?", id, TurkishFormat.TarihEkle(TurkishFormat.Bugun(), -30, "day"));
        // Latest attended session date; a null or empty result is shown as "—".
        string son = app.Db.DegerMetin(
            "SELECT MAX(`seans_tarihi`) FROM `rezervasyon` WHERE `uye_id` = ? AND `durum` = 'katildi'",
            id);

        // The block note appears only when an end date exists and its day string compares
        // ordinally at or after today, so a block ending today still shows.
        string engel = !k.Bos("rezervasyon_engel_bitis") &&
                       string.CompareOrdinal(SessionRules.Gun(k["rezervasyon_engel_bitis"]), TurkishFormat.Bugun()) >= 0
            ? "Engel: " + TurkishFormat.TarihBicim(k["rezervasyon_engel_bitis"]) : null;
        UIElement[] kart =
        {
            Ui.Istatistik("Aktif paket", paketler.Count.ToString(TurkishFormat.Kultur), "kart", "mavi"),
            Ui.Istatistik("Vadesi geçen borç", TurkishFormat.ParaBicim(borc), "cuzdan", borc > 0 ? "kirmizi" : "yesil"),
            Ui.Istatistik("Gelmeme (30 gün)", gelmeme.ToString(TurkishFormat.Kultur), "uyari",
                gelmeme > 0 ? "turuncu" : "gri", engel),
            Ui.Istatistik("Son katılım", string.IsNullOrEmpty(son) ? "—" : TurkishFormat.TarihBicim(son), "onay", "yesil"),
        };
        // Cards sit in a two-column grid; package lines and actions are appended beneath it.
        var ic = Ui.Dikey(10, Ui.Izgara(kart, 2, 10, 0));
        foreach (Kayit p in paketler)
        {
            var yazi = Ui.ZenginYazi("• ", (app.GorunumAdi("paket", p.Tam("paket_id")), true),
                    " — " + (p.Tam("toplam_seans") > 0 ? TurkishFormat.SayiKisa(p["kalan_seans"]) + " seans" : "sınırsız")
                    + ", bitiş " + TurkishFormat.TarihBicim(p["bitis_tarihi"]));
            // Non-active packages get their status badge beside the line; active ones stay plain
            // text.
            ic.Children.Add(p.Metin("durum") != "aktif"
                ? JoinRow(yazi, Ui.SecimRozeti(app, "uyelik", "durum", p["durum"]))
                : yazi);
        }
        // The warning text depends on whether the current user may read measurement records.
        if (!k.Bos("saglik_uyarisi"))
            ic.Children.Add(Ui.Uyari("Sağlık uyarısı var" + (app.Kimlik.Izin("olcum", "oku")
                ? " — ayrıntı ölçüm / sağlık kayıtlarında."
                : " — ayrıntıyı yalnızca eğitmen ve yönetici görür."), "uyari"));

        var dugmeler = new WrapPanel();
        // Only FrameworkElements are added, so a null from WaButon is silently skipped; the margin
        // spaces buttons inside the wrap panel.
        void AddAction(UIElement? d)
        {
            if (d is FrameworkElement fe)
            {
                fe.Margin = new Thickness(0, 0, 8, 8);
                dugmeler.Children.Add(fe);
            }
        }
        // Each action is gated by its write permission; the WhatsApp button below has no
        // permission check but disappears when no link can be built.
        if (app.Kimlik.Izin("satis", "yaz"))
            AddAction(Ui.Buton("Paket sat", "ana", "sepet", () => Gezgin.YeniKayit("satis", new { uye_id = id })));
        if (app.Kimlik.Izin("rezervasyon", "yaz"))
            AddAction(Ui.Buton("Rezervasyon", "ikincil", "takvim", () => Gezgin.YeniKayit("rezervasyon", new { uye_id = id })));
        if (app.Kimlik.Izin("olcum", "yaz"))
            AddAction(Ui.Buton("Ölçüm gir", "ikincil", "nabiz", () => Gezgin.YeniKayit("olcum", new { uye_id = id })));
        AddAction(WaButon(k.Metin("telefon"), "Merhaba " + k.Metin("ad_soyad") + ", "));
        // The button row is added only if at least one action survived.
        if (dugmeler.Children.Count > 0) ic.Children.Add(dugmeler);
        return Ui.Bolum("Özet", ic);
    }

    /// <summary>Üyelik ayrıntısı: kalan·kullanılan·yanan seans, dönem, dondurma
    /// özeti; dondurma ekleme işlemi.</summary>
    public static UIElement UyelikDetay(Kayit u, Uygulama app)
    {
        // A total of zero or less means an unlimited package.
        bool sinirli = u.Tam("toplam_seans") > 0;
        string ek = (u.Tam("dondurulan_gun") > 0 ? "+" + u.Tam("dondurulan_gun") + " gün dondurma" : "Dondurma yok")
                  + (u.Tam("uzatma_gun") > 0 ? ", +" + u.Tam("uzatma_gun") + " gün uzatma" : "");
        // The denominator adds extra sessions to the total: toplam 10, ek 2, kalan 3 shows "3 /
        // 12"; the card turns orange when a limited package has 2 or fewer left.
        UIElement[] kart =
        {
            Ui.Istatistik("Kalan seans", !sinirli ? "Sınırsız"
                : TurkishFormat.SayiKisa(u["kalan_seans"]) + " / " + (u.Tam("toplam_seans") + u.Tam("ek_seans")),
                "kart", sinirli && u.Ondalik("kalan_seans") <= 2 ? "turuncu" : "mavi"),
            Ui.Istatistik("Kullanılan", TurkishFormat.SayiKisa(u["kullanilan_seans"]), "onay", "yesil",
                "Bloke: " + TurkishFormat.SayiKisa(u["rezerve_seans"])),
            Ui.Istatistik("Yanan seans", TurkishFormat.SayiKisa(u["yanan_seans"]), "alev",
                u.Ondalik("yanan_seans") > 0 ? "kirmizi" : "gri", "Geç iptal / gelmeme"),
            Ui.Istatistik("Bitiş", TurkishFormat.TarihBicim(u["bitis_tarihi"]), "takvim", "mor", ek),
        };
        var ic = Ui.Dikey(10, Ui.Izgara(kart, 2, 10, 0));
        // Used freeze days count only approved freezes within the limit (limit_disi = 0); COALESCE
        // yields 0 when there are none.
        long kulDondurma = app.Db.DegerTam(
            "SELECT COALESCE(SUM(`gun_sayisi`),0) FROM `dondurma` WHERE `uyelik_id` = ? " +
            "AND `durum` = 'onaylandi' AND `limit_disi` = 0", u.Id);
        ic.Children.Add(Ui.Ipucu("Dondurma hakkı: " + u.Tam("dondurma_hakki_gun") + " gün / "
            + u.Tam("dondurma_adedi") + " kez; kullanılan " + kulDondurma
            + " gün. Aylık ücretsiz geç iptal: " + u.Tam("aylik_ucretsiz_gec_iptal") + "."));
        // The freeze button needs both write permission and a membership that is active, pending
        // or already frozen.
        if (app.Kimlik.Izin("dondurma", "yaz")
            && u.Metin("durum") is "aktif" or "beklemede" or "donduruldu")
        {
            long id = u.Id;
            ic.Children.Add(Ui.Yatay(
                Ui.Buton("Dondurma kaydı", "ikincil", "kar", () => Gezgin.YeniKayit("dondurma", new { uyelik_id = id }))));
        }
        return Ui.Bolum("Paket kullanımı", ic);
    }

    /// <summary>Ölçüm detayı: ilk-son-değişim tablosu; erişim kaydı düşürülür.</summary>
    public static UIElement OlcumDetay(Kayit o, Uygulama app)
    {
        // An access log entry is written every time this section is built, before the comparison
        // check, so it is logged even when fewer than two measurements exist.
        app.KayitEkle("goruntule", "olcum", o.Id,
            "Sağlık / ölçüm verisi görüntülendi: " + app.GorunumAdi("uye", o.Tam("uye_id")));
        // Ordering by date then id keeps same-day measurements in a stable order, so first and
        // last are well defined.
        var liste = app.Listele("olcum", new Kosul { ["uye_id"] = o.Tam("uye_id") }, "tarih ASC, id ASC");
        if (liste.Count < 2)
            return Ui.Bolum("Gelişim", Ui.Yazi("Gelişim karşılaştırması için en az iki ölçüm gerekir.",
                true, boyut: 13, wrap: true));
        // onceki is the second-to-last entry; with exactly two measurements it equals ilk, so both
        // change columns show the same value.
        Kayit ilk = liste[0], son = liste[liste.Count - 1], onceki = liste[liste.Count - 2];
        var satir = new List<object[]>();
        foreach (var (kod, ad) in new[] { ("kilo_kg", "Kilo (kg)"), ("vki", "VKİ"), ("yag_orani", "Yağ oranı (%)"),
                     ("bel_cm", "Bel (cm)"), ("kalca_cm", "Kalça (cm)"), ("bel_kalca", "Bel / kalça") })
        {
            // A metric is skipped only when both first and last values are empty; if one side is
            // missing the row stays and its change shows "—".
            if (Cevir.NullVeyaBos(son[kod]) && Cevir.NullVeyaBos(ilk[kod])) continue;
            satir.Add(new object[] { ad, TurkishFormat.SayiKisa(ilk.Ondalik(kod), 2), TurkishFormat.SayiKisa(son.Ondalik(kod), 2),
                DifferenceText(son[kod], ilk[kod]), DifferenceText(son[kod], onceki[kod]) });
        }
        var t = Ui.Tablo(new TabloSutunu[]
        {
            new TabloSutunu("Ölçü", false, "*", 90), new TabloSutunu("İlk (" + TurkishFormat.TarihBicim(ilk["tarih"]) + ")", true),
            new TabloSutunu("Son (" + TurkishFormat.TarihBicim(son["tarih"]) + ")", true),
            new TabloSutunu("Toplam değişim", true), new TabloSutunu("Son iki ölçüm", true),
        }, satir, null, null, "Kayıt bulunamadı.", true, null, true);
        return Ui.Bolum("Gelişim (" + liste.Count + " ölçüm)", t);
    }

    /// <summary>
    /// Returns x minus y with a plus sign prefixed on gains; either side empty gives "—". Example:
    /// x 72.5, y 75 gives d = -2.5, so no plus is added.
    /// </summary>
    internal static string DifferenceText(object x, object y)
    {
        if (Cevir.NullVeyaBos(x) || Cevir.NullVeyaBos(y)) return "—";
        decimal d = Cevir.Ondalik(x) - Cevir.Ondalik(y);
        return (d > 0 ? "+" : "") + TurkishFormat.SayiKisa(d, 2);
    }

    public static UIElement PanoBugun(Uygulama app)
    {
        // The daily update runs each time the dashboard is built, before today's sessions are
        // read.
        SessionRules.GunlukGuncelle(app);
        var k = new Kosul { ["tarih"] = TurkishFormat.Bugun(), ["durum !="] = "iptal" };
        // A trainer sees only their own sessions; when their trainer id is null the filter uses 0.
        if (SessionRules.EgitmenMi(app)) k["egitmen_id"] = SessionRules.EgitmenId(app) ?? 0;
        var liste = app.Listele("ders_seans", k, "baslangic_saati ASC");
        // Rows use SeansSatiri with links enabled, matching the shared SeansSutunlari columns.
        var t = Ui.Tablo(SeansSutunlari, liste.Select(s => SeansSatiri(app, s)).ToList(),
            null, null, "Bugün ders yok.", true, null, false);
        var yol = Ui.Buton("Haftalık program", "hayalet", "takvim", () => Gezgin.Sayfa("program"));
        yol.HorizontalAlignment = HorizontalAlignment.Left;
        yol.Margin = new Thickness(12, 0, 0, 10);
        return Ui.Dikey(8, t, yol);
    }

    /// <summary>Seans tablolarının sütunları.</summary>
    public static readonly TabloSutunu[] SeansSutunlari =
    {
        new TabloSutunu("Saat"),
        new TabloSutunu("Ders", Oran: "2*"),
        new TabloSutunu("Eğitmen", Oran: "2*"),
        new TabloSutunu("Salon", Oran: "2*"),
        new TabloSutunu("Dolu / kapasite"),
    };

    /// <summary>Yenileme bekleyen ilk yedi üyelik; her satırda hazır
    /// WhatsApp mesajı.</summary>
    public static UIElement PanoYenileme(Uygulama app)
    {
        // Only the first seven entries, in the order SessionRules returns them, are shown.
        var t = SessionRules.YenilemeListesi(app).Take(7).ToList();
        // The studio name is appended at the end of each message; an unset setting becomes an
        // empty string.
        string firma = app.Ayar("firma_adi") ?? string.Empty;
        var satir = new List<object[]>();
        foreach (Kayit uyelik in t)
        {
            // The member may not be found; name falls back to an empty string.
            Kayit uye = app.Bul("uye", uyelik.Tam("uye_id"));
            string kalan = uyelik.Tam("toplam_seans") > 0 ? TurkishFormat.SayiKisa(uyelik["kalan_seans"]) + " seans" : "Sınırsız";
            // Placeholders in order: member name, package name from the list's _paket field,
            // remaining sessions or "Sınırsız", end date, studio name.
            string metin = string.Format("Merhaba {0}, {1} paketinizde {2} kaldı (bitiş {3}). Yenilemek için bize yazabilirsiniz. {4}", uye?.Metin("ad_soyad") ?? "", uyelik.Metin("_paket"), kalan, TurkishFormat.TarihBicim(uyelik["bitis_tarihi"]), firma);
            // The link closure uses this local member id.
            long uyeId = uyelik.Tam("uye_id");
            satir.Add(new object[]
            {
                Ui.Baglanti(uye?.Metin("ad_soyad") ?? "", delegate { Gezgin.Ac("uye", uyeId); }), uyelik.Metin("_paket"), kalan,
                TurkishFormat.TarihBicim(uyelik["bitis_tarihi"]), WaButon(uye?.Metin("telefon"), metin, yalnizSimge: true)
            });
        }
        // Five columns pair with the five cells built above; the last, untitled one holds the
        // icon-only WhatsApp button.
        var tb = Ui.Tablo(new TabloSutunu[]
        {
            new TabloSutunu("Üye", false, "3*", 80),
            new TabloSutunu("Paket", false, "2*", 60),
            new TabloSutunu("Kalan"),
            new TabloSutunu("Bitiş"),
            new TabloSutunu(""),
        }, satir, null, null, "Yenileme bekleyen üye yok.", true, null, false);
        var tum = Ui.Buton("Tüm takip listesi", "hayalet", "liste", () => Gezgin.Sayfa("takip"));
        tum.HorizontalAlignment = HorizontalAlignment.Left;
        tum.Margin = new Thickness(12, 0, 0, 10);
        return Ui.Dikey(8, tb, tum);
    }

}
