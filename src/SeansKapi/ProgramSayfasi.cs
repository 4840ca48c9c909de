/*
 * Builds a weekly timetable page for class sessions. Ciz reads the week, salon and instructor
 * filters from the page context and loads the seven days starting at SessionRules.HaftaBasi. It
 * groups the sessions by start time and day offset, then draws the filters, week navigation,
 * summary figures and the grid. ProgramIzgarasi turns the grouped data into a Grid and calls
 * SeansKutusu for each session. Every filter or navigation action writes its values back into
 * b.Parametreler and calls b.Yenile. The role-gated week copy runs inside a database transaction
 * and then moves the page to the following week.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CY.Arayuz;
using CY.Veri;

namespace SeansKapi
{
    public static class ProgramSayfasi
    {
        /// <summary>
        /// Ids and dates are formatted with the invariant culture, so parameter strings stay the
        /// same whatever the UI culture is.
        /// </summary>
        private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

        /// <summary>
        /// Any text that Cevir.SayisalMi rejects becomes 0, and 0 means "no filter" everywhere
        /// below; for example "abc" gives 0, which shows all salons.
        /// </summary>
        private static long Sayi(string s) { return Cevir.SayisalMi(s) ? Cevir.Tam(s) : 0; }

        public static object Ciz(Uygulama app, SayfaBaglami b)
        {
            // If the hafta parameter is missing or cannot be parsed, the page falls back to today;
            // otherwise the parsed date is normalised to yyyy-MM-dd.
            string hafta = TurkishFormat.TarihCoz(SessionRules.Metin(b.Al("hafta")))?.ToString("yyyy-MM-dd", Inv)
                ?? TurkishFormat.Bugun();
            // Any day is snapped to the start of its week, and paz is six days later, so the query
            // below covers seven days inclusive.
            string haftaBasi = SessionRules.HaftaBasi(hafta);
            string paz = TurkishFormat.TarihEkle(haftaBasi, 6);
            long salonId = Sayi(b.Al("salon"));
            long egitmenFiltre = Sayi(b.Al("egitmen"));

            var salonlar = app.Listele("salon_alan", new Kosul(), "ad ASC").ToDictionary(s => s.Id, s => s.Metin("ad"));
            // Only active instructors are listed here; sessions whose instructor is missing from
            // this dictionary get their name through GorunumAdi in SeansKutusu.
            var egitmenler = app.Listele("egitmen", new Kosul { ["aktif"] = 1 }, "ad_soyad ASC").ToDictionary(e => e.Id, e => e.Metin("ad_soyad"));
            var dersler = app.Listele("ders_tipi", new Kosul(), "ad ASC").ToDictionary(d => d.Id);

            // Both date bounds are inclusive, and the salon and instructor conditions are added
            // only for positive ids.
            var kosul = new Kosul { ["tarih >="] = haftaBasi, ["tarih <="] = paz };
            if (salonId > 0) kosul["salon_alan_id"] = salonId;
            if (egitmenFiltre > 0) kosul["egitmen_id"] = egitmenFiltre;
            var seanslar = app.Listele("ders_seans", kosul, "baslangic_saati ASC, salon_alan_id ASC");

            // Rows are keyed by the start-time text and ordered with an ordinal comparer; each row
            // maps a day offset to the sessions that fall in that cell.
            var izgara = new SortedDictionary<string, Dictionary<int, List<Kayit>>>(StringComparer.Ordinal);
            foreach (var s in seanslar)
            {
                // The day offset from the week start becomes the column index; because the query
                // limits dates to the week, it stays in 0–6.
                int gun = SessionRules.GunArasi(haftaBasi, SessionRules.Gun(s["tarih"]));
                var bas = SessionRules.SaatMetni(s["baslangic_saati"]);
                // The inner dictionary and list are created the first time a time slot or cell is
                // seen.
                if (!izgara.TryGetValue(bas, out var satir)) izgara[bas] = satir = new Dictionary<int, List<Kayit>>();
                if (!satir.TryGetValue(gun, out var list)) satir[gun] = list = new List<Kayit>();
                list.Add(s);
            }

            var haftaG = Ui.Tarih("Hafta", Cevir.Tarih(haftaBasi), false);
            haftaG.Width = 170;
            var salonG = Ui.Secim("Salon", salonlar.Select(kv => new SecimOgesi(kv.Key.ToString(Inv), kv.Value)), salonId > 0 ? salonId.ToString(Inv) : null, "Tüm salonlar");
            salonG.Width = 210;
            var egitmenG = Ui.Secim("Eğitmen", egitmenler.Select(kv => new SecimOgesi(kv.Key.ToString(Inv), kv.Value)), egitmenFiltre > 0 ? egitmenFiltre.ToString(Inv) : null, "Tüm eğitmenler");
            egitmenG.Width = 210;
            // Filters of 0 are stored as null so the parameter is cleared, and then the context is
            // asked to refresh.
            void Reload(string yeniHafta, long salon, long egitmen)
            {
                b.Parametreler["hafta"] = yeniHafta;
                b.Parametreler["salon"] = salon > 0 ? salon.ToString(Inv) : null;
                b.Parametreler["egitmen"] = egitmen > 0 ? egitmen.ToString(Inv) : null;
                b.Yenile();
            }
            // The date picker and selections are read only at click time; an empty date keeps the
            // current week start.
            var filtreB = Ui.Buton("Göster", "ikincil", "filtre", () =>
                Reload(haftaG.Deger?.ToString("yyyy-MM-dd", Inv) ?? haftaBasi, Sayi(salonG.SeciliDeger), Sayi(egitmenG.SeciliDeger)));
            filtreB.VerticalAlignment = VerticalAlignment.Bottom;

            var filtre = new WrapPanel();
            foreach (var el in new FrameworkElement[] { haftaG, salonG, egitmenG, filtreB })
            {
                el.Margin = new Thickness(0, 0, 12, 4);
                filtre.Children.Add(el);
            }

            // The navigation buttons keep the current salon and instructor filters and move the
            // date by seven days from the week start.
            var nav = Ui.Yatay(8,
                Ui.Buton("Önceki hafta", "hayalet", "geri", () => Reload(TurkishFormat.TarihEkle(haftaBasi, -7), salonId, egitmenFiltre)),
                Ui.Buton("Bu hafta", "hayalet", "takvim", () => Reload(TurkishFormat.Bugun(), salonId, egitmenFiltre)),
                Ui.Buton("Sonraki hafta", "hayalet", "ileri", () => Reload(TurkishFormat.TarihEkle(haftaBasi, 7), salonId, egitmenFiltre)));

            // Özet
            var aktifSeanslar = seanslar.Where(s => s.Metin("durum") != "iptal").ToList();
            // Capacity and filled counts skip cancelled sessions, while the waiting-list total
            // below counts every loaded session.
            long toplamKap = aktifSeanslar.Sum(s => s.Tam("kapasite"));
            long toplamDolu = aktifSeanslar.Sum(s => s.Tam("dolu_sayisi"));
            // The decimal cast keeps the fraction: 7 filled of 9 gives 700/9 ≈ 77.8, shown with
            // one decimal; zero capacity shows a dash instead of dividing.
            var ozet = Ui.DengeliIzgara(new UIElement[]
                {
                    Ui.Istatistik("Seans", aktifSeanslar.Count.ToString(TurkishFormat.Kultur), "takvim", "ana"),
                    Ui.Istatistik("Dolu yer / kapasite", toplamDolu + " / " + toplamKap, "kullanicilar", "mavi"),
                    Ui.Istatistik("Haftalık doluluk", toplamKap > 0 ? "%" + TurkishFormat.SayiKisa((decimal)toplamDolu * 100 / toplamKap, 1) : "—", "pasta", "yesil"),
                    Ui.Istatistik("Bekleme listesi", seanslar.Sum(s => s.Tam("bekleyen_sayisi")).ToString(TurkishFormat.Kultur), "saat", "sari"),
                }, 4, 16, 220);

            UIElement icerik = izgara.Count > 0
                ? Ui.GenisTablo(ProgramIzgarasi(app, haftaBasi, izgara, dersler, egitmenler, salonlar, salonId > 0), 1000)
                : Ui.Bos("Bu hafta için seans yok. Önceki haftayı açıp \"Haftayı kopyala\" ile program oluşturabilir ya da tek tek seans ekleyebilirsiniz.", "takvim");

            var yigin = Ui.Dikey(16,
                Ui.Kart(filtre), nav, ozet,
                Ui.Kart(icerik, TurkishFormat.TarihBicim(haftaBasi) + " – " + TurkishFormat.TarihBicim(paz)),
                Ui.Ipucu("Kırmızı: dolu, turuncu: %70 üzeri dolu, gri: iptal. Kutuya tıklayınca seans masası açılır."));

            // The copy panel appears only for permitted roles and only when the week has at least
            // one session, including cancelled ones.
            if (app.Kimlik.RolIzinli(new[] { "resepsiyon" }) && seanslar.Count > 0)
            {
                var adetG = Ui.Sayi("Kaç hafta ileriye kopyalansın", 4, min: 1, max: 8);
                adetG.Width = 260;
                adetG.HorizontalAlignment = HorizontalAlignment.Left;
                var kopyala = Ui.Buton("Haftayı kopyala", "ana", "kopyala", () =>
                {
                    // The role is checked again at click time, because the button was built when
                    // the page was drawn.
                    if (!app.Kimlik.RolIzinli(new[] { "resepsiyon" })) { app.Bildir("hata", "Haftalık programı yalnızca yönetici ve resepsiyon kopyalayabilir."); return; }
                    // The count is clamped to 1–8 and a missing value becomes 1; for example 12
                    // becomes 8.
                    int adet = (int)Math.Max(1, Math.Min(8, adetG.Deger ?? 1));
                    (int uretilen, int atlanan) sonuc = (0, 0);
                    // The result tuple is filled by the closure inside the transaction; when Dene
                    // reports failure, the method returns with no notice and no reload.
                    if (!KayitIslemleri.Dene(app, () => sonuc = app.Db.Islem(() => SessionRules.HaftaKopyala(app, haftaBasi, adet, salonId > 0 ? salonId : null))))
                        return;
                    // A warning is shown instead of success when nothing was created, for example
                    // when every target slot was skipped.
                    app.Bildir(sonuc.uretilen > 0 ? "basari" : "uyari",
                        sonuc.uretilen + " seans oluşturuldu" + (sonuc.atlanan > 0 ? ", " + sonuc.atlanan + " seans zaten vardı ya da salon/eğitmen çakışması nedeniyle atlandı" : "") + ".");
                    // Other views are told that ders_seans changed, and then the page moves one
                    // week forward to show the first copied week.
                    KayitIslemleri.Duyur("ders_seans");
                    Reload(TurkishFormat.TarihEkle(haftaBasi, 7), salonId, egitmenFiltre);
                });
                kopyala.HorizontalAlignment = HorizontalAlignment.Left;
                yigin.Children.Add(Ui.Kart(Ui.Dikey(10,
                    adetG,
                    Ui.Ipucu(TurkishFormat.TarihBicim(haftaBasi) + " – " + TurkishFormat.TarihBicim(paz) + " haftasındaki iptal edilmemiş seanslar" + (salonId > 0 ? " (yalnızca seçili salon)" : "") + " sonraki haftalara aynı gün ve saatte kopyalanır. Aynı salon ve saatte seansı olan günler ile salon / eğitmen çakışmaları atlanır; kapasite her seansta o günkü çalışır alet sayısından hesaplanır."),
                    kopyala), "Seans üretimi"));
            }

            var sayfa = new SayfaIcerigi(yigin) { AltBaslik = TurkishFormat.TarihBicim(haftaBasi) + " – " + TurkishFormat.TarihBicim(paz) };
            // The button is added only with write permission, and the page refreshes only when
            // YeniKayit returns a record.
            if (app.Kimlik.Izin("ders_seans", "yaz"))
                sayfa.Aksiyonlar.Add(Ui.Buton("Yeni seans", "ana", "ekle", () =>
                {
                    if (Gezgin.YeniKayit("ders_seans") != null) b.Yenile();
                }));
            return sayfa;
        }

        // --- Izgara ---
        private static UIElement ProgramIzgarasi(Uygulama app, string pzt,
            SortedDictionary<string, Dictionary<int, List<Kayit>>> izgara,
            Dictionary<long, Kayit> dersler, Dictionary<long, string> egitmenler,
            Dictionary<long, string> salonlar, bool salonSecili)
        {
            var tablo = new Grid { SnapsToDevicePixels = true };
            // Column 0 is a fixed 64px time column; the seven day columns share the rest of the
            // width equally, with at least 130px each.
            tablo.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(64) });
            for (int k = 0; k < 7; k++) tablo.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MinWidth = 130 });
            tablo.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Cells draw only right and bottom borders; the wrapper at the end adds top and left,
            // so no line is drawn twice.
            Border Hucre(int satir, int sutun, UIElement icerik, bool baslik = false)
            {
                var kenar = new Border
                {
                    BorderThickness = new Thickness(0, 0, 1, 1),
                    Padding = new Thickness(6),
                    Child = icerik,
                };
                kenar.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
                if (baslik) kenar.SetResourceReference(Border.BackgroundProperty, "HeaderBrush");
                Grid.SetRow(kenar, satir);
                Grid.SetColumn(kenar, sutun);
                tablo.Children.Add(kenar);
                return kenar;
            }

            string bugun = TurkishFormat.Bugun();
            Hucre(0, 0, Ui.Yazi("Saat", false, 12.5, true, true), true);
            for (int k = 0; k < 7; k++)
            {
                var t = TurkishFormat.TarihEkle(pzt, k);
                // The non-null assertion relies on TarihEkle returning a date text that
                // Cevir.Tarih can parse.
                var gunAd = Ui.Yazi(TurkishFormat.GunAdi(TurkishFormat.IsoGun(Cevir.Tarih(t)!.Value)), false, 12.5, true);
                var tarih = Ui.Yazi(TurkishFormat.TarihBicim(t), true, 11.5);
                // Today is found by comparing date strings, so TarihEkle and Bugun must produce
                // the same format for the highlight to match.
                if (t == bugun) { gunAd.SetResourceReference(TextBlock.ForegroundProperty, "AccentBrush"); tarih.SetResourceReference(TextBlock.ForegroundProperty, "AccentBrush"); }
                var baslikHucre = Hucre(0, k + 1, Ui.Dikey(0, gunAd, tarih), true);
                if (t == bugun) baslikHucre.SetResourceReference(Border.BackgroundProperty, "AccentLightBrush");
            }

            // Row 0 holds the headers, so time-slot rows start at 1 and grow in izgara's sorted
            // order.
            int satirNo = 1;
            foreach (var (saat, gunler) in izgara)
            {
                tablo.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Hucre(satirNo, 0, Ui.Yazi(saat, false, 12.5, true, true), true);
                for (int k = 0; k < 7; k++)
                {
                    // Every day gets a cell even when it is empty, so the borders form a complete
                    // grid.
                    var kutu = Ui.Dikey(6);
                    if (gunler.TryGetValue(k, out var liste))
                        foreach (var s in liste)
                            kutu.Children.Add(SeansKutusu(app, s, dersler, egitmenler, salonlar, salonSecili));
                    Hucre(satirNo, k + 1, kutu);
                }
                satirNo++;
            }

            var kapsa = new Border { BorderThickness = new Thickness(1, 1, 0, 0), Child = tablo, CornerRadius = new CornerRadius(4) };
            kapsa.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            return kapsa;
        }

        private static UIElement SeansKutusu(Uygulama app, Kayit s, Dictionary<long, Kayit> dersler,
            Dictionary<long, string> egitmenler, Dictionary<long, string> salonlar, bool salonSecili)
        {
            // The lesson type may be missing; then the title shows a dash and the colour strip
            // uses the accent brush.
            var ders = dersler.GetValueOrDefault(s.Tam("ders_tipi_id"));
            long kapasite = s.Tam("kapasite");
            long dolu = s.Tam("dolu_sayisi");
            bool iptal = s.Metin("durum") == "iptal";
            // A session counts as full only with positive capacity; it is near-full at 70% or
            // more, so 7/10 turns orange while 10/10 turns red instead of orange.
            bool dolmus = !iptal && kapasite > 0 && dolu >= kapasite;
            bool neredeyse = !iptal && !dolmus && kapasite > 0 && (decimal)dolu / kapasite >= 0.7m;

            // Renk şeridi (ders renk koduna göre).
            string renk = SessionRules.Metin(ders?["renk"]);
            var serit = new Border { Width = 4, CornerRadius = new CornerRadius(3, 0, 0, 3) };
            // Only #RRGGBB codes are used as the strip colour; any other text falls back to the
            // theme accent.
            if (Regex.IsMatch(renk, "^#[0-9a-fA-F]{6}$")) serit.Background = new SolidColorBrush(RenkAraclari.Coz(renk));
            else serit.SetResourceReference(Border.BackgroundProperty, "AccentBrush");
            DockPanel.SetDock(serit, Dock.Left);

            string eg = egitmenler.TryGetValue(s.Tam("egitmen_id"), out var e) ? e : app.GorunumAdi("egitmen", s.Tam("egitmen_id"));
            // The salon name is appended only when no salon filter is set, because with a filter
            // every box shares the same salon.
            string alt = eg + (!salonSecili ? " · " + salonlar.GetValueOrDefault(s.Tam("salon_alan_id"), "") : "");
            // For example, 8 filled of 12 with 2 waiting gives "8/12 · +2 bekleme"; cancelled
            // sessions show only "İptal".
            string durumYazi = iptal ? "İptal" : dolu + "/" + kapasite + (s.Tam("bekleyen_sayisi") > 0 ? " · +" + s.Tam("bekleyen_sayisi") + " bekleme" : "") + (s.Metin("durum") == "yapildi" ? " · yoklama alındı" : "");
            var yazilar = Ui.Dikey(1,
                Ui.Yazi(ders?.MetinVeyaNull("ad") ?? "—", false, 12.5, true),
                Ui.Yazi(alt, true, 11.5),
                Ui.Yazi(durumYazi, false, 11.5, dolmus, true));
            yazilar.Margin = new Thickness(7, 5, 6, 5);

            var icerik = new DockPanel { LastChildFill = true };
            icerik.Children.Add(serit);
            icerik.Children.Add(yazilar);

            var kart = new Border
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Child = icerik,
                Cursor = System.Windows.Input.Cursors.Hand,
            };
            // Cancelled sessions are never full or near-full, so they keep the default brushes and
            // are only dimmed below.
            kart.SetResourceReference(Border.BorderBrushProperty, dolmus ? "DangerBrush" : neredeyse ? "WarnBrush" : "LineBrush");
            kart.SetResourceReference(Border.BackgroundProperty, dolmus ? "DangerLightBrush" : neredeyse ? "WarnLightBrush" : "CardBrush");
            if (iptal) kart.Opacity = 0.55;
            kart.ToolTip = ders?.Metin("ad") + " · " + TurkishFormat.TarihBicim(s["tarih"]) + " " + SessionRules.SaatMetni(s["baslangic_saati"]) + "–" + SessionRules.SaatMetni(s["bitis_saati"]) + "\nSeans masasını aç";
            // Only the id is captured by the click handler, not the whole record.
            long id = s.Id;
            // Marking the event handled stops the click from bubbling to enclosing elements before
            // the session desk opens.
            kart.MouseLeftButtonUp += (_, e) => { e.Handled = true; Gezgin.Sayfa("seans-masasi", new { seans = id }); };
            return kart;
        }
    }
}
