/*
 * Builds a follow-up page of five row lists (package renewals, overdue instalments, inactive
 * members, leads and today's birthdays) and returns them as one vertical panel. Ciz first runs the
 * daily session update, then reads today's date, the firm name and the sale-write permission once.
 * It fills each list from queries, one object array per row. The order of each array must match
 * the column definitions passed to Ui.Tablo at the end. Most rows end with a member link and a
 * SkArayuz.WaButon carrying a prefilled message that quotes the firm name.
 */
using CY.Arayuz;
using CY.Veri;

namespace SeansKapi;

/// <summary>
/// Geri kazanım listeleri: "Yenileme bekleyen", "Geciken taksit", "Hareketsiz üye", "Aday takibi" ve doğum günleri;
/// hepsinde de doğrudan aksiyon var.
/// </summary>
public static class TakipSayfasi
{
    /// <summary>
    /// The page context b is used only to refresh the page after an overdue instalment has been
    /// edited.
    /// </summary>
    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        // The daily update runs before any list is read, so every section below works from the
        // updated data.
        SessionRules.GunlukGuncelle(app, false);
        var bugun = TurkishFormat.Bugun();
        var firma = app.Ayar("firma_adi") ?? string.Empty;
        // This is checked once. When it is false, the renewal and lead rows pass null to JoinRow
        // instead of a sale button.
        var satisYazabilir = app.Kimlik.Izin("satis", "yaz");

        // — Yenileme —— kalan seans 2 ve altında ya da paketin bitiş tarihi yaklaşmış
        var yenilemeler = new List<object[]>();
        foreach (var s in SessionRules.YenilemeListesi(app))
        {
            // Renewal entries whose member record cannot be found are dropped rather than shown
            // with a blank name.
            if (app.Bul("uye", s.Tam("uye_id")) is not Kayit uye)
            {
                continue;
            }
            // A package with a session count shows what is left, for example kalan_seans 2 gives
            // "2 seans". One without a count is labelled "süreli". The same text is reused in the
            // message.
            var seans = s.Tam("toplam_seans") > 0 ? $"{TurkishFormat.SayiKisa(s["kalan_seans"])} seans" : "süreli";
            // A positive value means days left and a negative value means days past. For example,
            // -3 is shown as "3 gün geçti".
            var gun = SessionRules.GunArasi(bugun, s.Metin("bitis_tarihi"));
            // The id is copied into a local so the button lambda captures this row's member.
            var uid = uye.Id;
            yenilemeler.Add(new object[] {
                Baglanti(uid, uye.Metin("ad_soyad")),
                s.Metin("_paket"),
                seans,
                Ui.IkiSatir(TurkishFormat.TarihBicim(s["bitis_tarihi"]),
                    gun < 0 ? Math.Abs(gun) + " gün geçti" : gun + " gün kaldı"),
                SkArayuz.JoinRow(
                    SkArayuz.WaButon(uye.Metin("telefon"),
                        $"Merhaba {uye.Metin("ad_soyad")}, {s.Metin("_paket")} paketinizde {seans} kaldı ve paket {TurkishFormat.TarihBicim(s["bitis_tarihi"])} tarihinde bitiyor. Yeni dönem için paketinizi yenilemek ister misiniz? {firma}"),
                    satisYazabilir
                        ? Ui.Buton("Yenile", "ikincil", "sepet", () => Gezgin.YeniKayit("satis", new { uye_id = uid }))
                        : null)
            });
        }

        // — Geciken taksit ————————————————————————————————————
        var geciken = new List<object[]>();
        // This total only counts amounts that are still unpaid on rows that are listed, and it
        // feeds the summary tile.
        decimal toplamGeciken = 0;
        // The query selects instalments due before today that are still in one of three open
        // states, oldest due date first.
        foreach (var t in app.Listele("tahsilat",
                     new Kosul { ["vade_tarihi <"] = bugun, ["durum"] = new[] { "planlandi", "kismi", "gecikti" } }, "vade_tarihi ASC"))
        {
            var kalan = t.Ondalik("tutar") - t.Ondalik("odenen_tutar");
            // Fully paid rows are skipped. For example, tutar 500 with odenen_tutar 500 is
            // skipped, while 500 with 200 paid lists 300.
            if (kalan <= 0)
            {
                continue;
            }
            toplamGeciken += kalan;
            // The member may be missing, so the name falls back to an empty string and the phone
            // to null.
            var uye = app.Bul("uye", t.Tam("uye_id"));
            // The arguments are in the reverse order from the renewal section, so days overdue
            // come out positive. The badge turns red above 15 days and orange above 7, so 10 days
            // is orange.
            var gun = SessionRules.GunArasi(SessionRules.Gun(t["vade_tarihi"]), bugun);
            var tid = t.Id;
            geciken.Add(new object[] {
                Baglanti(t.Tam("uye_id"), uye?.Metin("ad_soyad") ?? ""),
                Ui.Baglanti(t.Metin("makbuz_no") + " · " + t.Metin("aciklama"), () => { if (Gezgin.Duzenle("tahsilat", tid)) b.Yenile(); }),
                TurkishFormat.TarihBicim(t["vade_tarihi"]),
                Ui.Rozet(gun + " gün", gun > 15 ? "kirmizi" : (gun > 7 ? "turuncu" : "sari"), true),
                Ui.Kalin(TurkishFormat.ParaBicim(kalan)),
                SkArayuz.WaButon(uye?.Metin("telefon"),
                    $"Merhaba {uye?.Metin("ad_soyad")}, {TurkishFormat.TarihBicim(t["vade_tarihi"])} vadeli {TurkishFormat.ParaBicim(kalan)} tutarındaki üyelik taksitiniz henüz ödenmedi. Uygun olduğunuzda stüdyoda ya da havale ile ödeyebilirsiniz. {firma}", "Hatırlat")
            });
        }

        // — Hareketsiz üye —— aktif ama son 14 günde katılımı yok —————————————
        var hareketsiz = new List<object[]>();
        // This threshold is the date 14 days before today.
        var esik = TurkishFormat.TarihEkle(bugun, -14, "day");
        // Only members whose active membership began at least 14 days ago qualify. DISTINCT gives
        // one row per member even when they hold several memberships.
        foreach (var row in app.Db.Satirlar(
                     "SELECT DISTINCT `uye_id` FROM `uyelik` WHERE `durum` = 'aktif' AND `baslangic_tarihi` <= ?", [esik]))
        {
            var id = row.Tam("uye_id");
            var son = app.Db.DegerMetin(
                "SELECT MAX(`seans_tarihi`) FROM `rezervasyon` WHERE `uye_id` = ? AND `durum` IN ('katildi','rezerve')", [id]);
            // The latest attended or reserved session is compared as text against the threshold,
            // and anything on or after it counts as recent. A member with no session at all is
            // kept and shown as "Hiç katılmadı".
            if (!string.IsNullOrEmpty(son) && string.CompareOrdinal(son, esik) >= 0)
            {
                continue;
            }
            // The member record itself must also be active, not just the membership.
            if (app.Bul("uye", id) is not Kayit u || u.Metin("durum") != "aktif")
            {
                continue;
            }
            hareketsiz.Add(new object[] {
                Baglanti(id, u.Metin("ad_soyad")),
                string.IsNullOrEmpty(son) ? "Hiç katılmadı" : TurkishFormat.TarihBicim(son),
                TurkishFormat.SayiKisa(u["kalan_seans"]),
                SkArayuz.WaButon(u.Metin("telefon"),
                    $"Merhaba {u.Metin("ad_soyad")}, sizi bir süredir stüdyoda göremedik. Bu haftanın derslerinde yerinizi ayıralım mı? {firma}")
            });
        }

        // — Aday takibi ————————————————————————————————————
        var adaylar = new List<object[]>();
        // Leads are listed with the newest first.
        foreach (var u in app.Listele("uye", new Kosul { ["durum"] = "aday" }, "olusturma DESC"))
        {
            // This takes the most recent reservation of any status, with ties broken by the
            // highest id. A null result is shown as "Deneme yok".
            var son = app.Db.Satir("""
                SELECT r.`seans_tarihi`, r.`durum` FROM `rezervasyon` r
                WHERE r.`uye_id` = ? ORDER BY r.`seans_tarihi` DESC, r.`id` DESC LIMIT 1
                """, [u.Id]);
            var aid = u.Id;
            // A lead with no follow-up value gets a yellow "Yeni" badge instead of a choice badge.
            adaylar.Add(new object[] {
                Baglanti(aid, u.Metin("ad_soyad")),
                u.Bos("aday_takip") ? Ui.Rozet("Yeni", "sari", true) : Ui.SecimRozeti(app, "uye", "aday_takip", u["aday_takip"]),
                u.Bos("kaynak") ? "—" : app.Goster("uye", "kaynak", u["kaynak"]),
                son is null ? Ui.Yazi("Deneme yok", true, 13, false, true) : SkArayuz.JoinRow(Ui.Yazi(TurkishFormat.TarihBicim(son["seans_tarihi"]), false, 13, false, false), Ui.SecimRozeti(app, "rezervasyon", "durum", son["durum"])),
                SkArayuz.JoinRow(
                    SkArayuz.WaButon(u.Metin("telefon"),
                        $"Merhaba {u.Metin("ad_soyad")}, {firma} deneme dersi hakkında bilgi vermek isteriz. Size uygun gün ve saat hangisi? "),
                    satisYazabilir ? Ui.Buton("Satış", "ikincil", "sepet", () => Gezgin.YeniKayit("satis", new { uye_id = aid })) : null)
            });
        }

        // — Doğum günü ——————————————————————————————————
        var dogum = new List<object[]>();
        foreach (var u in app.Db.Satirlar(
                     "SELECT `id`, `ad_soyad`, `telefon`, `dogum_tarihi` FROM `uye` WHERE `durum` = 'aktif' AND `dogum_tarihi` IS NOT NULL"))
        {
            var d = u.Metin("dogum_tarihi");
            // Characters 5 to 9 hold the month-day part of a year-first date, so only day and
            // month are compared with today. Values shorter than 10 characters are ignored.
            if (d.Length >= 10 && d.Substring(5, 5) == bugun.Substring(5, 5))
            {
                dogum.Add(new object[] {
                    Baglanti(u.Id, u.Metin("ad_soyad")),
                    SkArayuz.WaButon(u.Metin("telefon"),
                        $"Doğum gününüz kutlu olsun {u.Metin("ad_soyad")}! Sağlıklı ve hareketli nice yıllar dileriz. {firma}", "Kutla")
                });
            }
        }

        // — Özet ———————————————————————————————————————
        var liste = Ui.Dikey(16,
            Ui.DengeliIzgara([
                Ui.Istatistik("Yenileme bekleyen", yenilemeler.Count.ToString(TurkishFormat.Kultur), "yenile", "turuncu"),
                Ui.Istatistik("Geciken taksit", TurkishFormat.ParaBicim(toplamGeciken), "uyari", "kirmizi", geciken.Count + " satır"),
                Ui.Istatistik("Hareketsiz üye (14 gün)", hareketsiz.Count.ToString(TurkishFormat.Kultur), "saat", "sari"),
                Ui.Istatistik("Takipteki aday", adaylar.Count.ToString(TurkishFormat.Kultur), "kullanici", "mavi")]));
        // Unlike the birthday card, the four main cards are always added, and each shows its
        // empty-list text when it has no rows.
        liste.Children.Add(Ui.Kart(Ui.Tablo(
                [new("Üye", false, "2*"), new("Paket", false, "2*"), new("Kalan", false, "Auto"), new("Bitiş", false, "Auto"), new("", false, "Auto")],
                yenilemeler, bos: "Yenileme bekleyen üye yok.", varsayilanSirala: true), "Yenileme listesi", aciklama: "Kalan seansı 2 ve altı ya da 7 gün içinde bitecek paketler"));
        liste.Children.Add(Ui.Kart(Ui.Tablo(
                [new("Üye", false, "2*"), new("Taksit", false, "3*"), new("Vade", false, "Auto"), new("Gecikme", false, "Auto"), new("Kalan", true, "Auto"), new("", false, "Auto")],
                geciken, bos: "Geciken taksit yok.", varsayilanSirala: true), "Geciken taksitler"));
        liste.Children.Add(Ui.Kart(Ui.Tablo(
                [new("Üye", false, "2*"), new("Son katılım", false, "*"), new("Kalan seans", true, "Auto"), new("", false, "Auto")],
                hareketsiz, bos: "Hareketsiz aktif üye yok.", varsayilanSirala: false), "Geri kazanım: 14 gündür gelmeyen aktif üyeler"));
        liste.Children.Add(Ui.Kart(Ui.Tablo(
                [new("Aday", false, "2*"), new("Takip", false, "Auto"), new("Kaynak", false, "*"), new("Son deneme", false, "2*"), new("", false, "Auto")],
                adaylar, bos: "Takipte aday yok.", varsayilanSirala: true), "Aday ve deneme dersi takibi"));
        // The birthday card appears only when someone matches today.
        if (dogum.Count > 0)
        {
            liste.Children.Add(Ui.Kart(Ui.Tablo(
                [new("Üye", false, "*"), new("", false, "Auto")],
                dogum, bos: "Kayıt bulunamadı.", varsayilanSirala: false), "Bugün doğum günü olanlar"));
        }

        // The subtitle is today's date in long form.
        return new SayfaIcerigi(liste) { AltBaslik = TurkishFormat.TarihUzun(bugun) };
    }

    /// <summary>Üye kaydını açan bağlantı.</summary>
    internal static System.Windows.UIElement Baglanti(long id, string ad) =>
        Ui.Baglanti(ad, () => Gezgin.Ac("uye", id));
}
