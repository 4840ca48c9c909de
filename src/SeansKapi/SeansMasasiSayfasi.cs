/*
 * Builds the session desk page. Ciz picks a session id from the page context and keeps instructors
 * to their own sessions. It then shows either a selection screen of near and unfinished past
 * sessions, or the desk for one session. Masa loads that session's reservations once, caches their
 * members, and builds the statistics, equipment layout, participant table with attendance
 * controls, waitlist, quick booking, cancellations and session cancellation from that single list.
 * Local functions share the dictionaries of radio buttons and level checkboxes filled while rows
 * are built. Each write goes through KayitIslemleri.Dene and, on success, announces the changed
 * tables and rebuilds the page through b.Yenile.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using CY.Arayuz;
using CY.Belge;
using CY.Veri;

namespace SeansKapi;

/// <summary>
/// Seans masası: yoklama (işaretlenmeyen kişi "gelmedi" sayılır), alet yerleşimi, bekleme listesi,
/// hızlı rezervasyon ve iptal.
/// </summary>
public static class SeansMasasiSayfasi
{
    /// <summary>
    /// Used when a member id is turned into a picker value, so the id text does not depend on the
    /// current UI culture.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    /// <summary>
    /// Shared by both tables on the selection screen. ToRow supplies the date cell, and
    /// SkArayuz.SeansSatiri supplies the cells for the remaining columns.
    /// </summary>
    private static readonly TabloSutunu[] SecimSutunlari =
    {
        new("Tarih"), new("Saat"), new("Ders", Oran: "2*"), new("Eğitmen", Oran: "2*"), new("Salon", Oran: "2*"),
        new("Dolu / kapasite"),
    };

    /// <summary>
    /// Entry point. A session is chosen from the numeric "seans" parameter, or else from b.Id when
    /// the view "v" is "ders_seans". A value of 0 means no session, and the selection screen is
    /// shown.
    /// </summary>
    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        // A missing or non-numeric "seans" value yields 0, so the fallback below can still apply.
        var sid = SessionRules.Metin(b.Al("seans")) is { } s && Cevir.SayisalMi(s) ? Cevir.Tam(s) : 0;
        // The record id of the page is used only when no explicit session parameter was given.
        if (sid == 0 && SessionRules.Metin(b.Al("v")) == "ders_seans")
        {
            sid = b.Id ?? 0;
        }

        // A null result, whether from id 0 or a lookup that finds nothing, sends the user to the
        // selection screen.
        var seans = sid != 0 ? app.Bul("ders_seans", sid) : null;
        var egitmenRol = SessionRules.EgitmenMi(app);
        var benimEgitmen = egitmenRol ? SessionRules.EgitmenId(app) : null;
        UIElement? uyari = null;
        // An instructor whose own id is null is compared as 0, so the desk opens for them only on
        // sessions whose egitmen_id is also 0. Any mismatch drops the session and shows the
        // warning above the selection tables instead.
        if (seans is not null && egitmenRol && seans.Tam("egitmen_id") != benimEgitmen.GetValueOrDefault())
        {
            seans = null;
            uyari = Ui.Uyari("Bu seans size ait değil; eğitmenler yalnızca kendi seanslarının masasını açabilir.");
        }

        return seans is null
            ? SecimEkrani(app, uyari, egitmenRol, benimEgitmen)
            : Masa(app, b, seans, egitmenRol);
    }

    /// <summary>
    /// Runs two queries. The first lists non-cancelled sessions from today through tomorrow in
    /// chronological order. The second lists up to ten past sessions still in "planli" state,
    /// newest first. Both are limited to the instructor's own sessions for instructor users.
    /// </summary>
    private static object SecimEkrani(Uygulama app, UIElement? uyari, bool egitmenRol, long? benimEgitmen)
    {
        // TarihEkle with 1 day gives tomorrow, so together with the lower bound the window covers
        // exactly two calendar days.
        var kosul = new Kosul
        {
            ["tarih >="] = TurkishFormat.Bugun(),
            ["tarih <="] = TurkishFormat.TarihEkle(TurkishFormat.Bugun(), 1, "day"),
            ["durum !="] = "iptal",
        };
        if (egitmenRol)
        {
            kosul["egitmen_id"] = benimEgitmen.GetValueOrDefault();
        }

        var yakin = app.Listele("ders_seans", kosul, "tarih ASC, baslangic_saati ASC");
        // Past sessions still "planli" are the ones whose attendance was never completed, which
        // the card title below reflects.
        var gecmisKosul = new Kosul { ["durum"] = "planli", ["tarih <"] = TurkishFormat.Bugun() };
        if (egitmenRol)
        {
            gecmisKosul["egitmen_id"] = benimEgitmen.GetValueOrDefault();
        }

        var gecmis = app.Listele("ders_seans", gecmisKosul, "tarih DESC, baslangic_saati DESC", 10);

        // Places the formatted date before the cells from SeansSatiri so each row matches the six
        // columns of SecimSutunlari.
        object[] ToRow(Kayit s) => new object[] { TurkishFormat.TarihBicim(s["tarih"]) }.Concat(SkArayuz.SeansSatiri(app, s, true)).ToArray();

        // The row click uses the row index to look up the record in the same list that produced
        // the rows, so the list and its rows must stay in the same order.
        var icerik = Ui.Dikey(16, uyari, Ui.Kart(Ui.Tablo(SecimSutunlari, yakin.Select(ToRow).ToList(),
            bos: "Bugün ve yarın için seans yok.", satirAc: i => Gezgin.Sayfa("seans-masasi", new { seans = yakin[i].Id })), "Bugün ve yarın"));
        // The past-sessions card appears only when it has rows. The near-sessions card is always
        // shown and falls back to its empty text.
        if (gecmis.Count > 0)
        {
            icerik.Children.Add(Ui.Kart(Ui.Tablo(SecimSutunlari, gecmis.Select(ToRow).ToList(),
                bos: "Kayıt bulunamadı.", satirAc: i => Gezgin.Sayfa("seans-masasi", new { seans = gecmis[i].Id })), "Yoklaması alınmamış geçmiş seanslar"));
        }

        return new SayfaIcerigi(icerik)
        {
            AltBaslik = "Bir seans seçin",
            Aksiyonlar = { Ui.Buton("Haftalık program", "ikincil", "takvim", () => Gezgin.Sayfa("program")) },
        };
    }

    /// <summary>
    /// Builds the desk for one session. Every section reads from the same reservation list loaded
    /// once, and all actions end in RefreshAll, which rebuilds the whole page instead of patching
    /// controls.
    /// </summary>
    private static object Masa(Uygulama app, SayfaBaglami b, Kayit seans, bool egitmenRol)
    {
        // Management rights unlock re-taking closed attendance and cancelling the whole session.
        var yonetim = SessionRules.Yetkili(app);
        // Reservation write permission controls booking, cancelling, waitlist promotion, and, for
        // non-instructors, attendance.
        var rezervasyonYazabilir = app.Kimlik.Izin("rezervasyon", "yaz");
        var tip = app.Bul("ders_tipi", seans.Tam("ders_tipi_id"));
        var salon = app.Bul("salon_alan", seans.Tam("salon_alan_id"));
        var sid = seans.Id;
        // The order by bekleme_sirasi and then id sets the waitlist order, the participant
        // numbering, and which reservation wins when two point to the same equipment.
        var rezervasyonlar = app.Listele("rezervasyon", new Kosul { ["ders_seans_id"] = sid }, "bekleme_sirasi ASC, id ASC");
        var uyeler = new Dictionary<long, Kayit>();
        // Each member is fetched once, even when they appear in several reservations. TryAdd keeps
        // the first entry and ignores repeats.
        foreach (var uyeId in rezervasyonlar.Select(r => r.Tam("uye_id")))
        {
            uyeler.TryAdd(uyeId, app.Bul("uye", uyeId)!);
        }

        // The same permission decides both whether health notes are queried and which legend text
        // the layout shows.
        var saglikGorur = app.Kimlik.Izin("olcum", "oku");
        var zaman = SessionRules.SeansZamani(seans);
        // Hours left until the start, as a decimal. For example, 90 minutes gives 5400 / 3600 =
        // 1.5. The value turns negative once the session has started.
        var kalanSaat = (decimal)(zaman - SessionRules.Simdi()).TotalSeconds / 3600m;
        // A missing session type or empty equipment type becomes "yok", which hides the equipment
        // layout and changes the capacity caption.
        var alet = tip?.MetinVeyaNull("alet_turu") ?? "yok";
        var seviyeYetki = yonetim || egitmenRol;
        // 12 is passed as the fallback hours for the cancellation window.
        var iptalSuresi = SessionRules.Ayar(app, "iptal_suresi_saat", 12m);
        // The cast truncates, so a setting of 3.9 days becomes 3.
        var toleransGun = (int)SessionRules.Ayar(app, "borc_tolerans_gun", 3m);
        // Keyed by reservation id. It holds only the "Katıldı" button of each row and is filled
        // while the participant table is built.
        var isaretler = new Dictionary<long, RadioButton>();
        // Keyed by member id. It is filled only when the level-upgrade column is shown.
        var seviyeKutulari = new Dictionary<long, CheckBox>();

        // An unknown level leaves FirstOrDefault with a default tuple whose Item2 is null, which
        // becomes an empty string.
        string SeviyeAdi(Kayit uye) => SessionRules.Seviyeler.FirstOrDefault(x => x.Item1 == uye.Metin("seviye")).Item2 ?? "";

        // Announces both tables with id 0 and then rebuilds the page, so counters, seats and the
        // waitlist are all read fresh.
        void RefreshAll()
        {
            KayitIslemleri.Duyur("rezervasyon", 0);
            KayitIslemleri.Duyur("ders_seans", 0);
            b.Yenile();
        }

        // A member missing from the cache becomes an empty Kayit, so name and level cells render
        // empty instead of failing.
        Kayit FindMember(long id) => uyeler.GetValueOrDefault(id) ?? new Kayit();
        // Son sağlık notu yalnızca ölçüm okuma izni olana gösterilir.
        string GetHealthNote(long uyeId) => saglikGorur
            ? SessionRules.Metin(app.Db.DegerMetin(
                "SELECT `saglik_notu` FROM `olcum` WHERE `uye_id` = ? AND `saglik_notu` IS NOT NULL AND `saglik_notu` != '' ORDER BY `tarih` DESC, `id` DESC LIMIT 1", uyeId))
            : "";
        // Id 0 or a missing membership gives an empty text. A total of zero or less reads as
        // unlimited. Otherwise the remaining count is shown with one decimal, for example "4
        // kaldı".
        string DescribeMembership(long uyelikId)
        {
            var u = uyelikId != 0 ? app.Bul("uyelik", uyelikId) : null;
            return u is null
                ? ""
                : u.Tam("toplam_seans") <= 0
                    ? "sınırsız"
                    : TurkishFormat.SayiKisa(u["kalan_seans"], 1) + " kaldı";
        }
        // Üye işaretleri: hamilelik rozeti ve sağlık uyarısı simgesi (not, izin varsa ipucunda).
        UIElement[] BuildBadges(Kayit uye)
        {
            // Zero, one or two badges are returned, so callers append them after the name without
            // checking the count.
            var rozetler = new List<UIElement>();
            if (!uye.Bos("hamile"))
            {
                rozetler.Add(Ui.Rozet("Hamile", "pembe", true));
            }

            if (!uye.Bos("saglik_uyarisi"))
            {
                // Without the measurement-read permission GetHealthNote returns an empty text
                // without querying, and the tooltip falls back to the generic notice.
                var not = GetHealthNote(uye.Id);
                var simge = new Simge { Ad = "kalp", Boyut = 14 };
                // A resource reference lets the icon colour follow the theme brush.
                simge.SetResourceReference(Simge.RenkProperty, "DangerBrush");
                rozetler.Add(new Border
                {
                    Child = simge,
                    Background = Brushes.Transparent,
                    VerticalAlignment = VerticalAlignment.Center,
                    ToolTip = not.Length > 0 ? not : "Sağlık uyarısı var (ayrıntıyı eğitmen ve yönetici görür)",
                });
            }

            return rozetler.ToArray();
        }

        // Only the "Katıldı" button is read. A row is sent as "gelmedi" when that button is
        // unchecked, including rows where neither option was chosen. Level upgrades are sent only
        // for checked boxes, and only when the user may change levels.
        void SaveAttendance()
        {
            var isaret = isaretler.ToDictionary(kv => kv.Key,
                kv => kv.Value.IsChecked == true ? "katildi" : "gelmedi");
            var yukselt = seviyeYetki
                ? seviyeKutulari.Where(kv => kv.Value.IsChecked == true).Select(kv => kv.Key).ToList()
                : new List<long>();
            var n = 0;
            // n is assigned inside the delegate. When Dene reports failure, the method returns
            // before any notification or refresh.
            if (!KayitIslemleri.Dene(app, () => n = SessionRules.YoklamaTamamla(app, sid, isaret, yukselt)))
            {
                return;
            }

            app.Bildir("basari", $"Yoklama tamamlandı: {n} katılım. İşaretlenmeyenler \"gelmedi\" sayıldı." +
                (yukselt.Count > 0 ? $" {yukselt.Count} üyenin seviyesi yükseltildi." : ""));
            // Member records are announced as well because level upgrades can change them.
            KayitIslemleri.Duyur("uye", 0);
            RefreshAll();
        }

        // Hızlı rezervasyon
        void BookSeat(long uyeId, string kaynak)
        {
            // Writes a "rezerve" row and then reads it back. The stored row's status, waitlist
            // position, equipment and membership decide the message, and a "bekleme" status shows
            // the waitlist warning.
            if (!KayitIslemleri.Dene(app, () =>
            {
                // A picker value that is empty or non-numeric arrives here as 0 and is rejected
                // with a message inside Dene.
                if (uyeId == 0)
                {
                    throw new Hata("Üye seçin.");
                }

                var rid = app.Kaydet("rezervasyon", new Kayit { ["ders_seans_id"] = sid, ["uye_id"] = uyeId, ["durum"] = "rezerve", ["kaynak"] = kaynak });
                var r = app.Bul("rezervasyon", rid)!;
                app.Bildir(r.Metin("durum") == "bekleme" ? "uyari" : "basari",
                    r.Metin("durum") == "bekleme"
                        ? $"Seans dolu; üye bekleme listesine {r.Tam("bekleme_sirasi")}. sıradan eklendi."
                        : $"Rezervasyon yapıldı{(!r.Bos("alet_id") ? $": {app.GorunumAdi("alet", r.Tam("alet_id"))}" : "")}. Paket: {app.GorunumAdi("uyelik", r.Tam("uyelik_id"))}.");
                // The overdue-debt warning comes after the booking message, using the same
                // tolerance days as the table badges.
                var borc = SessionRules.UyeBorc(app, uyeId, toleransGun);
                if (borc > 0)
                {
                    app.Bildir("uyari", $"Üyenin vadesi geçmiş {TurkishFormat.ParaBicim(borc, "₺")} borcu var.");
                }
            }))
            {
                return;
            }

            RefreshAll();
        }

        // The session is late to cancel when hours left are below the window. For example, 5 hours
        // left against a 12-hour window asks for confirmation. After the start, the negative hours
        // are shown as 0.
        void CancelReservation(long rid)
        {
            // Seans başlangıcına kalan süre iptal süresinin altındaysa iptal geç iptal sayılır; önce onay istenir.
            if (kalanSaat < iptalSuresi
                && !Ileti.Sor($"Derse {TurkishFormat.SayiKisa(Math.Max(0m, kalanSaat), 1)} saat kaldı; bu iptal geç iptal sayılır. Devam edilsin mi?",
                    "Geç iptal", "İptal et", "Vazgeç"))
            {
                return;
            }

            var mesajTuru = "basari";
            var mesaj = "";
            if (!KayitIslemleri.Dene(app, () =>
            {
                var r = app.Bul("rezervasyon", rid);
                // Rejects a reservation that no longer exists or belongs to another session.
                if (r is null || r.Tam("ders_seans_id") != sid)
                {
                    throw new Hata("Rezervasyon bulunamadı.");
                }

                // Only "iptal" is written. The row is read back because the stored status and
                // credit fields decide whether it counted as a full refund, a free late cancel or
                // a burned credit.
                app.Kaydet("rezervasyon", new Kayit { ["durum"] = "iptal" }, rid);
                var guncel = app.Bul("rezervasyon", rid)!;
                mesaj = guncel.Metin("durum") == "iptal"
                    ? "İptal edildi; kredi iade edildi."
                    : (guncel.Bool("ucretsiz_gec_iptal") ? "Geç iptal: paketin bu ayki ücretsiz geç iptal hakkı kullanıldı, kredi iade edildi."
                        : guncel.Metin("kredi_durumu") == "yandi" ? $"Geç iptal: {TurkishFormat.SayiKisa(guncel["kredi"], 2)} seans yandı (kurallar sözleşmede yazılıdır)."
                        : "Geç iptal kaydedildi.");
                // A burned credit turns the success notice into a warning.
                if (guncel.Metin("kredi_durumu") == "yandi")
                {
                    mesajTuru = "uyari";
                }
            }))
            {
                return;
            }

            // The message is shown only after Dene succeeds, using the values set inside the
            // delegate.
            app.Bildir(mesajTuru, mesaj);
            RefreshAll();
        }

        // --- Sayfa kuruluşu -------------------------------------------------------
        var icerik = Ui.Dikey(16);
        // The capacity caption says whether the capacity comes from working equipment of the type
        // or from the room. "Dolu" turns red when bookings reach capacity.
        icerik.Children.Add(Ui.DengeliIzgara(new UIElement[]
        {
            Ui.Istatistik("Kapasite", seans.Tam("kapasite").ToString(TurkishFormat.Kultur), "izgara", "ana",
                tip is not null && alet != "yok" ? "Çalışır " + SessionRules.AletTurleri.GetValueOrDefault(alet, "") + " sayısından" : "Salon kapasitesinden"),
            Ui.Istatistik("Dolu", seans.Tam("dolu_sayisi").ToString(TurkishFormat.Kultur), "kullanicilar",
                seans.Tam("dolu_sayisi") >= seans.Tam("kapasite") ? "kirmizi" : "mavi", $"En az {tip?.Tam("min_katilimci") ?? 0} kişi"),
            Ui.Istatistik("Bekleme", seans.Tam("bekleyen_sayisi").ToString(TurkishFormat.Kultur), "saat", "sari", null),
            Ui.Istatistik("Katılan", seans.Tam("katilan_sayisi").ToString(TurkishFormat.Kultur), "onay", "yesil",
                !seans.Bos("yoklama_tamam") ? "Yoklama " + TurkishFormat.TarihSaatBicim(seans["yoklama_zamani"]) : "Yoklama alınmadı"),
        }, 4, 16, 220));

        // The countdown appears only for a planned session that has not started yet.
        var durum = SkArayuz.JoinRow(Ui.SecimRozeti(app, "ders_seans", "durum", seans["durum"]),
            seans.Metin("durum") == "planli" && kalanSaat > 0 ? Ui.Yazi("başlamasına " + TurkishFormat.SayiKisa(kalanSaat, 1) + " saat", soluk: true, boyut: 12) : null);
        icerik.Children.Add(Ui.Kart(Ui.TanimListesi(new (string, object)[]
        {
            ("Ders", SkArayuz.JoinRow(Ui.Yazi(tip?.MetinVeyaNull("ad") ?? "—", false, 13), Ui.SecimRozeti(app, "ders_tipi", "seviye", tip?["seviye"] ?? "tum"))),
            ("Zaman", TurkishFormat.TarihUzun(seans["tarih"], false) + " " + SessionRules.SaatMetni(seans["baslangic_saati"]) + "–" + SessionRules.SaatMetni(seans["bitis_saati"])),
            ("Eğitmen / salon", app.GorunumAdi("egitmen", seans.Tam("egitmen_id")) + " · " + salon?.Metin("ad")),
            ("Durum", durum),
        }), "Seans"));

        // Alet yerleşimi: her alet, üzerine rezerve edilmiş üyeyle birlikte gösterilir.
        if (tip is not null && alet != "yok" && salon is not null)
        {
            // Maps equipment id to its reservation. With the list ordered by waitlist position and
            // id, a later reservation on the same equipment overwrites an earlier one.
            var aletRezervasyonu = new Dictionary<long, Kayit>();
            foreach (var r in rezervasyonlar)
            {
                // Cancelled and waitlisted rows are left out, so their equipment shows as free.
                if ((r.Metin("durum") is "rezerve" or "katildi" or "gelmedi") && !r.Bos("alet_id"))
                {
                    aletRezervasyonu[r.Tam("alet_id")] = r;
                }
            }

            // Column count comes from the room. 0 falls back to 4, and other values are held
            // between 1 and 12, so 20 becomes 12 and -3 becomes 1.
            var sutunSayisi = (int)Math.Max(1L, Math.Min(12L, salon.Tam("yerlesim_sutun") == 0 ? 4L : salon.Tam("yerlesim_sutun")));
            var yerlesim = new UniformGrid { Columns = sutunSayisi };
            // Lists every piece of equipment in the room, including inactive items and items of
            // other types, so the grid mirrors the physical room.
            foreach (var aletKaydi in app.Listele("alet", new Kosul { ["salon_alan_id"] = salon.Id }, "konum_sira ASC, kod ASC"))
            {
                var rez = aletRezervasyonu.GetValueOrDefault(aletKaydi.Id);
                var uygun = aletKaydi.Metin("tur") == alet;
                var kutu = Ui.Dikey(2, Ui.Yazi(aletKaydi.Metin("kod"), false, 13, true),
                    Ui.Yazi(SessionRules.AletTurleri.GetValueOrDefault(aletKaydi.Metin("tur"), aletKaydi.Metin("tur")), soluk: true, boyut: 11));
                var arka = "CardBrush";
                var cerceve = "LineBrush";
                var kalinlik = 1d;
                var opaklik = 1d;
                // Order of precedence: inactive, then wrong type, then reserved, then empty. A
                // reservation on inactive or unsuitable equipment is not drawn on its card.
                if (aletKaydi.Metin("durum") != "aktif")
                {
                    kutu.Children.Add(Ui.Yazi(app.Goster("alet", "durum", aletKaydi["durum"]), false, 11.5));
                    arka = "CardAltBrush";
                    cerceve = "DangerBrush";
                    opaklik = 0.7;
                }
                else if (!uygun)
                {
                    opaklik = 0.45;
                    arka = "CardAltBrush";
                }
                else if (rez is not null)
                {
                    var uye = FindMember(rez.Tam("uye_id"));
                    var adSatiri = new List<UIElement> { Ui.Yazi(uye.Metin("ad_soyad"), false, 12, true) };
                    adSatiri.AddRange(BuildBadges(uye));
                    kutu.Children.Add(SkArayuz.JoinRow(adSatiri.ToArray()));
                    kutu.Children.Add(Ui.Yazi(SeviyeAdi(uye) + " · " + DescribeMembership(rez.Tam("uyelik_id")), soluk: true, boyut: 11));
                    // A status outside these three keeps the default card brushes.
                    switch (rez.Metin("durum"))
                    {
                        case "rezerve":
                            arka = "InfoLightBrush";
                            cerceve = "InfoBrush";
                            break;
                        case "katildi":
                            arka = "OkLightBrush";
                            cerceve = "OkBrush";
                            break;
                        case "gelmedi":
                            cerceve = "DangerBrush";
                            kalinlik = 2;
                            break;
                    }
                }
                else
                {
                    kutu.Children.Add(Ui.Yazi("Boş", true, 11.5, false, true));
                }

                var aletKarti = new Border
                {
                    Child = kutu,
                    Padding = new Thickness(9, 7, 9, 7),
                    Margin = new Thickness(0, 0, 8, 8),
                    CornerRadius = new CornerRadius(6),
                    BorderThickness = new Thickness(kalinlik),
                    Opacity = opaklik,
                    MinHeight = 74,
                };
                // Brushes are set by resource key so cards follow theme changes.
                aletKarti.SetResourceReference(Border.BackgroundProperty, arka);
                aletKarti.SetResourceReference(Border.BorderBrushProperty, cerceve);
                yerlesim.Children.Add(aletKarti);
            }

            icerik.Children.Add(Ui.Kart(Ui.Dikey(8, yerlesim,
                Ui.Ipucu("Beyaz: boş · mavi: rezerve · yeşil: katıldı · kırmızı çerçeve: gelmedi · soluk: arızalı / bakımda ya da bu derse uygun olmayan alet. Kalp simgesi sağlık uyarısıdır"
                    + (saglikGorur ? "; üzerine gelince not görünür." : "; ayrıntıyı yalnızca eğitmen ve yönetici görür."))),
                "Alet yerleşimi — " + salon.Metin("ad")));
        }

        // Only booked and attended rows are participants. Waitlisted and cancelled rows get their
        // own sections below.
        var katilimcilar = rezervasyonlar.Where(r => r.Metin("durum") is "rezerve" or "katildi" or "gelmedi").ToList();
        // Attendance is editable only when all of these hold: the session is not cancelled, it has
        // no hakedis_id, attendance is not done yet (or the user is a manager), the start is no
        // more than an hour away, and the user has write permission or is an instructor. For
        // example, with a 10:00 start the controls appear at 9:00.
        var yoklamaAcik = seans.Metin("durum") != "iptal" && seans.Bos("hakedis_id") && (seans.Bos("yoklama_tamam") || yonetim)
            && zaman <= SessionRules.Simdi().AddHours(1) && (rezervasyonYazabilir || egitmenRol);
        var satirBilgileri = new List<object?[]>();
        for (var i = 0; i < katilimcilar.Count; i++)
        {
            var r = katilimcilar[i];
            var rid = r.Id;
            var uyeId = r.Tam("uye_id");
            var uye = FindMember(uyeId);
            // Debt is queried once per participant row.
            var borc = SessionRules.UyeBorc(app, uyeId, toleransGun);
            var uyeYigini = new List<UIElement> { Ui.Baglanti(uye.Metin("ad_soyad"), () => Gezgin.Ac("uye", uyeId)) };
            uyeYigini.AddRange(BuildBadges(uye));
            if (borc > 0)
            {
                uyeYigini.Add(Ui.Rozet("Borçlu", "kirmizi", true));
            }

            var uyeHucresi = Ui.Dikey(1, SkArayuz.JoinRow(uyeYigini.ToArray()), Ui.Yazi(SeviyeAdi(uye), soluk: true, boyut: 11.5));
            // The cells must line up with sutunlar. The attendance and level cells below are added
            // under exactly the conditions that add those columns.
            var satir = new List<object?>
            {
                (i + 1).ToString(TurkishFormat.Kultur),
                uyeHucresi,
                r.Bos("alet_id") ? "—" : app.GorunumAdi("alet", r.Tam("alet_id")),
                Ui.IkiSatir(app.GorunumAdi("uyelik", r.Tam("uyelik_id")), DescribeMembership(r.Tam("uyelik_id"))),
                Ui.SecimRozeti(app, "rezervasyon", "durum", r["durum"]),
            };
            if (yoklamaAcik)
            {
                var gelmedi = r.Metin("durum") == "gelmedi";
                // A group name per reservation keeps each row's two buttons exclusive. A row still
                // "rezerve" starts with neither button checked.
                var katildi = new RadioButton { Content = "Katıldı", GroupName = "yoklama-" + rid, IsChecked = r.Metin("durum") == "katildi", Margin = new Thickness(0, 0, 10, 0), VerticalAlignment = VerticalAlignment.Center };
                var gelmediSecenegi = new RadioButton { Content = "Gelmedi", GroupName = "yoklama-" + rid, IsChecked = gelmedi, VerticalAlignment = VerticalAlignment.Center };
                isaretler[rid] = katildi;
                satir.Add(SkArayuz.JoinRow(katildi, gelmediSecenegi));
                if (seviyeYetki)
                {
                    // Only the beginner and intermediate levels get an upgrade suggestion. Other
                    // levels get an empty cell so the columns stay aligned.
                    var oneri = uye.Metin("seviye") switch { "baslangic" => "Orta", "orta" => "İleri", _ => null };
                    if (oneri is not null)
                    {
                        var kutu = new CheckBox { Content = oneri, VerticalAlignment = VerticalAlignment.Center };
                        seviyeKutulari[uyeId] = kutu;
                        satir.Add(kutu);
                    }
                    else
                    {
                        satir.Add("");
                    }
                }
            }

            // Cancel appears only for "rezerve" rows of a planned session when the user may write.
            // Its label tells in advance whether the cancel will be late.
            satir.Add(r.Metin("durum") == "rezerve" && seans.Metin("durum") == "planli" && rezervasyonYazabilir
                ? Ui.Buton(kalanSaat >= iptalSuresi ? "İptal" : "Geç iptal", "hayalet", "kapat", () => CancelReservation(rid))
                : "");
            satirBilgileri.Add(satir.ToArray());
        }

        var sutunlar = new List<TabloSutunu>
        {
            new("#"), new("Üye", false, "2*", 170), new("Alet"), new("Paket", false, "2*", 150), new("Durum"),
        };
        if (yoklamaAcik)
        {
            sutunlar.Add(new TabloSutunu("Yoklama"));
            if (seviyeYetki)
            {
                sutunlar.Add(new TabloSutunu("Seviye yükselt"));
            }
        }

        // Header for the trailing action cell that every row ends with.
        sutunlar.Add(new TabloSutunu(""));

        UIElement? yoklamaAksiyonu = null;
        // No button is shown when attendance is closed or there are no participants. The label
        // changes once attendance has been completed.
        if (yoklamaAcik && katilimcilar.Count > 0)
        {
            yoklamaAksiyonu = Ui.Buton(seans.Bos("yoklama_tamam") ? "Yoklamayı tamamla" : "Yoklamayı güncelle", "ana", "onay", SaveAttendance);
        }

        icerik.Children.Add(Ui.Kart(Ui.Tablo(sutunlar, satirBilgileri,
            bos: "Bu seansta rezervasyon yok.", yalin: true), $"Katılımcılar ({katilimcilar.Count})", yoklamaAksiyonu));

        // Bekleme listesi
        var bekleme = rezervasyonlar.Where(r => r.Metin("durum") == "bekleme").ToList();
        if (bekleme.Count > 0)
        {
            // Derse kapanış süresinden az kaldıysa otomatik yükseltme kapalıdır; bekleyenlere
            // WhatsApp ile haber verilir, boş yer varsa "Derse al" ile elle alınır.
            var kapanisSaat = SessionRules.Ayar(app, "bekleme_kapanis_saat", 2m);
            // "First to confirm takes it" mode is on for a planned session that has not started
            // and has fewer hours left than the closing setting. For example, 1.5 hours against
            // the default 2 turns it on.
            var ilkOnaylayanAlir = seans.Metin("durum") == "planli" && kalanSaat > 0 && kalanSaat < kapanisSaat;
            // Free seats come from the session's stored counters, not from counting the loaded
            // rows.
            var bosKisi = seans.Tam("kapasite") - seans.Tam("dolu_sayisi");
            var firma = app.Ayar("firma_adi") ?? "";
            var satirlar = new List<object?[]>();
            foreach (var r in bekleme)
            {
                var uye = FindMember(r.Tam("uye_id"));
                var rid = r.Id;
                // Each member gets their own WhatsApp text with the session date, time, class name
                // and firm name.
                var mesaj = $"Merhaba {uye.Metin("ad_soyad")}, {TurkishFormat.TarihBicim(seans["tarih"])} {SessionRules.SaatMetni(seans["baslangic_saati"])} {tip?.Metin("ad")} dersinde yer açıldı. Katılmak isterseniz hemen yanıtlayın, ilk onaylayan alır. {firma}";
                var adSatiri = new List<UIElement> { Ui.Yazi(uye.Metin("ad_soyad"), false, 13) };
                adSatiri.AddRange(BuildBadges(uye));
                // "Derse al" is offered only when there is a free seat and the user may write. It
                // changes the existing waitlist row to "rezerve" and adds a note.
                Action? derseAl = bosKisi > 0 && rezervasyonYazabilir
                    ? () =>
                    {
                        if (!KayitIslemleri.Dene(app, () =>
                        {
                            app.Kaydet("rezervasyon", new Kayit { ["durum"] = "rezerve", ["aciklama"] = "Bekleme listesinden elle yükseltildi." }, rid);
                        }))
                        {
                            return;
                        }

                        app.Bildir("basari", "Üye bekleme listesinden derse alındı.");
                        RefreshAll();
                    }
                    : null;
                satirlar.Add(new object?[]
                {
                    r.Tam("bekleme_sirasi").ToString(TurkishFormat.Kultur),
                    SkArayuz.JoinRow(adSatiri.ToArray()),
                    DescribeMembership(r.Tam("uyelik_id")),
                    SessionRules.Metin(r["aciklama"]),
                    SkArayuz.JoinRow(SkArayuz.WaButon(uye.Metin("telefon"), mesaj), derseAl is null ? null : Ui.Buton("Derse al", "ikincil", "ekle", derseAl)),
                });
            }

            var bekIcerik = Ui.Dikey(10);
            // The warning appears only when the mode is on and a seat is actually free.
            if (ilkOnaylayanAlir && bosKisi > 0)
            {
                bekIcerik.Children.Add(Ui.Uyari($"Derse {TurkishFormat.SayiKisa(kalanSaat, 1)} saat kaldı: otomatik yükseltme kapalı, \"ilk onaylayan alır\" modundasınız. Bekleyenlere WhatsApp ile haber verin."));
            }

            bekIcerik.Children.Add(Ui.Tablo(new[] { new TabloSutunu("Sıra"), new TabloSutunu("Üye", false, "2*", 160), new TabloSutunu("Paket"), new TabloSutunu("Not", false, "3*", 160), new TabloSutunu("") }, satirlar, bos: "Kayıt bulunamadı.", yalin: true));
            icerik.Children.Add(Ui.Kart(bekIcerik, $"Bekleme listesi ({bekleme.Count})"));
        }

        // Hızlı rezervasyon: seçilen üye için kayıt açılır; seans doluysa üye bekleme listesine eklenir.
        if (rezervasyonYazabilir && seans.Metin("durum") == "planli")
        {
            // Members holding any reservation that is not cancelled, including waitlisted ones,
            // are left out of the picker.
            var kayitli = rezervasyonlar.Where(r => r.Metin("durum") is not ("iptal" or "gec_iptal" or "ders_iptal")).Select(r => r.Tam("uye_id")).ToHashSet();
            // Only active and candidate members are offered. The value is the id as invariant
            // text, and the label adds the level name and a candidate marker.
            var uyeG = Ui.AramaliSecim("Üye", app.Listele("uye", new Kosul { ["durum"] = new[] { "aktif", "aday" } }, "ad_soyad ASC")
                .Where(u => !kayitli.Contains(u.Id))
                .Select(u => new SecimOgesi(u.Id.ToString(Inv), u.Metin("ad_soyad") + " · " + SessionRules.Seviyeler.FirstOrDefault(x => x.Item1 == u.Metin("seviye")).Item2 + (u.Metin("durum") == "aday" ? " (aday)" : ""))).ToList(),
                null, "Aramak için yazın…");
            var kaynakG = Ui.Secim("Kaynak", new[]
            {
                new SecimOgesi("resepsiyon", "Resepsiyon"), new SecimOgesi("telefon", "Telefon"), new SecimOgesi("whatsapp", "WhatsApp"),
            }, "resepsiyon");
            // Instructors always book with source "egitmen", whatever the source picker shows.
            var rezervasyonButonu = Ui.Buton("Rezervasyon yap", "ana", "ekle", () => BookSeat(uyeG.SeciliDeger is { } s && Cevir.SayisalMi(s) ? Cevir.Tam(s) : 0, egitmenRol ? "egitmen" : kaynakG.SeciliDeger ?? "resepsiyon"));
            rezervasyonButonu.HorizontalAlignment = HorizontalAlignment.Left;
            icerik.Children.Add(Ui.Kart(Ui.Dikey(10,
                Ui.Form((uyeG, AlanGenisligi.Yarim), (kaynakG, AlanGenisligi.Yarim)),
                Ui.Ipucu("Seviye, hamilelik, paket (önce bitecek paket), haftalık sınır ve kapasite otomatik denetlenir; dolu seansta üye bekleme listesine eklenir, alet tercihi varsa o alet atanır."),
                rezervasyonButonu), "Hızlı rezervasyon"));
        }

        // İptaller
        var iptaller = rezervasyonlar.Where(r => r.Metin("durum") is "gec_iptal" or "iptal" or "ders_iptal").ToList();
        if (iptaller.Count > 0)
        {
            // Cancelled rows show member, status, credit outcome, a free-late-cancel marker and
            // the cancel time when one was recorded.
            var satirlar = iptaller.Select(r => new object?[]
            {
                FindMember(r.Tam("uye_id")).Metin("ad_soyad"),
                Ui.SecimRozeti(app, "rezervasyon", "durum", r["durum"]),
                SkArayuz.JoinRow(Ui.SecimRozeti(app, "rezervasyon", "kredi_durumu", r["kredi_durumu"]), r.Bool("ucretsiz_gec_iptal") ? Ui.Yazi("aylık ücretsiz hak", soluk: true, boyut: 11.5) : null),
                r.Bos("iptal_zamani") ? "" : TurkishFormat.TarihSaatBicim(r["iptal_zamani"]),
            }).ToList();
            icerik.Children.Add(Ui.Kart(Ui.Tablo(new[] { new TabloSutunu("Üye", Oran: "2*"), new TabloSutunu("Durum"), new TabloSutunu("Kredi", Oran: "2*"), new TabloSutunu("İptal zamanı") }, satirlar, bos: "Kayıt bulunamadı.", yalin: false), "İptaller"));
        }

        // Ders iptali: tüm rezervasyonların kredisini iade eder; sebebi
        // (ör. "En az katılımcı sayısına ulaşılmadı") seans kaydına yazılır.
        if (yonetim && seans.Metin("durum") == "planli")
        {
            // The reason is prefilled when bookings fall short of the type's minimum. For example,
            // a minimum of 4 with 2 booked fills it in. An empty reason is stored as a default
            // text.
            var nedenG = Ui.Metin("İptal nedeni", seans.Tam("dolu_sayisi") < (tip?.Tam("min_katilimci") ?? 0) ? "En az katılımcı sayısına ulaşılmadı" : "");

            // Asks first and writes only when confirmed. The record is saved as "iptal" with the
            // entered reason, or the default text when the reason is empty.
            void ConfirmCancel()
            {
                if (!Ileti.Sor("Ders iptal edilecek ve tüm rezervasyonların kredisi iade edilecek. Emin misiniz?", "Ders iptali", "Dersi iptal et", "Vazgeç"))
                {
                    return;
                }

                var neden = SessionRules.Metin(nedenG.Deger);
                if (!KayitIslemleri.Dene(app, () => app.Kaydet("ders_seans", new Kayit { ["durum"] = "iptal", ["iptal_nedeni"] = neden.Length > 0 ? neden : "Stüdyo tarafından iptal" }, sid)))
                {
                    return;
                }

                app.Bildir("basari", "Ders iptal edildi; tüm rezervasyonların kredisi iade edildi. Üyelere bildirmeyi unutmayın.");
                RefreshAll();
            }

            var buton = Ui.Buton("Dersi iptal et", "tehlike", "kapat", ConfirmCancel);
            buton.HorizontalAlignment = HorizontalAlignment.Left;
            icerik.Children.Add(Ui.Kart(Ui.Dikey(10, Ui.Form((nedenG, AlanGenisligi.Tam)), buton), "Ders iptali"));
        }

        // Without a session type the title starts with the separator.
        var baslik = tip?.Metin("ad") + " · " + TurkishFormat.TarihBicim(seans["tarih"]) + " " + SessionRules.SaatMetni(seans["baslangic_saati"]);
        // The session's day is passed to the weekly program so it opens on that week.
        var tarih = SessionRules.Gun(seans["tarih"]);
        return new SayfaIcerigi(icerik, "Seans masası")
        {
            AltBaslik = baslik,
            Aksiyonlar =
            {
                Ui.Buton("Seans kaydı", "hayalet", "belge", () => Gezgin.Ac("ders_seans", sid)),
                Ui.Buton("Haftalık program", "ikincil", "takvim", () => Gezgin.Sayfa("program", new { hafta = tarih })),
            },
        };
    }
}
