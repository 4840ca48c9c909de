/*
 * Fills the application with a pilates studio's demo operation by calling its own Kaydet, Listele
 * and SessionRules methods instead of writing rows directly. Bookings that break a rule therefore
 * surface as DogrulamaHatasi or Hata. Seed first creates staff users and the company name. Then,
 * inside one app.Db.Islem callback, it builds rooms, equipment, lesson types, trainers and
 * packages, and keeps their ids in local dictionaries keyed by short strings. Member plans are
 * built in memory, adjusted by index and turned into member and sale records. Later steps read
 * rows that earlier steps wrote, so the weekly timetable, bookings, attendance, freezes,
 * measurements, installment payments and trainer payouts must stay in this order.
 */
using CY.Veri;

namespace SeansKapi;

/// <summary>
/// Demo verisi: bir pilates stüdyosunun birkaç haftalık gerçekçi operasyonu.
/// Salonda 10 reformer, bir tower ve bir chair, demo üye portföyü, beş haftalık
/// ders programı, paket satışları, yoklamalar, ödemeler ve hakedişler.
/// Tüm yazımlar tek seferlik işlemde yapılır.
/// </summary>
public static class SkDemo
{
    /// <summary>
    /// Rounds to the nearest 100, with halves going away from zero. For example, 9900 * 0.25 = 2475
    /// becomes 24.75, rounds to 25 and gives 2500, while 14500 * 0.25 = 3625 becomes 36.25 and
    /// gives 3600. Used for down payments.
    /// </summary>
    static decimal Yuz(decimal x) => Math.Round(x / 100m, MidpointRounding.AwayFromZero) * 100m;

    /// <summary>
    /// Invariant culture for the date and number ToString calls here, so stored text does not
    /// depend on the machine's regional settings.
    /// </summary>
    static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;
    /// <summary>
    /// Passed as the last argument to every Kaydet call in Seed.
    /// </summary>
    static readonly KaydetSecenek Sessiz = KaydetSecenek.SessizSecenek;

    /// <summary>
    /// Holds, per package key, the saved paket id, the list price that sales copy as birim_fiyat,
    /// and the comma-separated gecerli_kategoriler string that member category sets are built from.
    /// </summary>
    sealed class PaketBilgi { public long Id; public decimal Fiyat; public string Kategoriler = ""; }
    /// <summary>
    /// In-memory view of a member used for booking decisions. CategorySet is the union of the
    /// categories of every package sold to the member. Hareketsiz keeps the member out of all
    /// bookings. Aday marks trial candidates, who never get package renewals.
    /// </summary>
    sealed class UyeBilgi { public long Id; public string Seviye = "baslangic"; public int Hamile; public HashSet<string> CategorySet = new(); public bool Hareketsiz; public bool Aday; }

    /// <summary>
    /// A member's plan before any record exists. Plans are first collected, then edited by list
    /// index, then saved, so the index of a plan is also the member's index in uyeler.
    /// </summary>
    sealed class PlanUye { public string Seviye = "baslangic"; public int Hamile; public List<PlanPaket> Paketler = new(); }
    /// <summary>
    /// DayOffset is the number of days from today to the sale date; it is negative for past sales.
    /// Odeme is either pesin or taksit.
    /// </summary>
    sealed class PlanPaket { public string Anahtar = ""; public int DayOffset; public string Odeme = "pesin"; }
    /// <summary>
    /// Shorthand for a plan holding exactly one package purchase; further purchases are inserted or
    /// appended later by index.
    /// </summary>
    static PlanUye Uye(string seviye, int hamile, string pkey, int gun, string odeme) =>
        new() { Seviye = seviye, Hamile = hamile, Paketler = { new() { Anahtar = pkey, DayOffset = gun, Odeme = odeme } } };



    /// <summary>
    /// Staff users and the company name are written before app.Db.Islem is called, not inside its
    /// callback. The returned reception and trainer user ids are reused inside it.
    /// </summary>
    public static void Seed(Uygulama app)
    {
        // Reference date for the whole seed. Every sale, freeze, maintenance and measurement date
        // is an offset from this string.
        string bugun = TurkishFormat.Bugun();
        app.AyarYaz("firma_adi", "Denge Reformer Pilates Stüdyosu");

        // ------------------------------------------------------------------
        // Personel
        long resepsiyonK = app.KullaniciOlustur("Elif Kaya", "resepsiyon@demo.local", "Demo1234", "resepsiyon");
        // Kept so the first trainer record can point at it through kullanici_id. The accounting
        // user's id is not needed later, so it is not stored.
        long egitmenK = app.KullaniciOlustur("Zeynep Arslan", "egitmen@demo.local", "Demo1234", "egitmen");
        app.KullaniciOlustur("Murat Çelik", "muhasebe@demo.local", "Demo1234", "muhasebe");

        // Everything from here to the end runs inside this single callback, including the
        // SessionRules calls that derive further rows from what was saved.
        app.Db.Islem(() =>
        {

            // ------------------------------------------------------------------
            // Salon alanları ve aletler
            long salon = app.Kaydet("salon_alan", new Kayit { ["ad"] = "Reformer Salonu", ["kapasite_kisi"] = 8, ["yerlesim_sutun"] = 4 }, null, null, Sessiz);
            // Mat sessions are only scheduled in this room. The private room holds R-09, R-10, the
            // tower and the chair.
            long matSalonu = app.Kaydet("salon_alan", new Kayit { ["ad"] = "Mat ve Yoga Salonu", ["kapasite_kisi"] = 14, ["yerlesim_sutun"] = 5 }, null, null, Sessiz);
            long ozelOda = app.Kaydet("salon_alan", new Kayit { ["ad"] = "Özel Ders Odası", ["kapasite_kisi"] = 3, ["yerlesim_sutun"] = 4 }, null, null, Sessiz);

            // Only reformers are stored here, keyed by code, because later code looks up only
            // R-01, R-02 and R-05 as members' preferred machines.
            var alet = new Dictionary<string, long>();
            // Creates R-01 to R-08 in the reformer room. R-08 is out of order with a fault note.
            // R-03's last maintenance was 86 days ago, so it comes due 4 days from now under its
            // 90-day period. The others use a random date.
            for (int i = 1; i <= 8; i++)
                alet[$"R-0{i}"] = app.Kaydet("alet", new Kayit
                {
                    ["kod"] = $"R-{i:00}", ["salon_alan_id"] = salon, ["tur"] = "reformer", ["konum_sira"] = i,
                    ["durum"] = i == 8 ? "arizali" : "aktif",
                    ["marka_model"] = i <= 4 ? "Balanced Body Allegro 2" : "Merrithew SPX Max Plus",
                    ["son_bakim_tarihi"] = i == 3 ? TurkishFormat.TarihEkle(bugun, -86) : Demo.Tarih(-70, -10),
                    ["bakim_periyodu_gun"] = 90,
                    ["ariza_notu"] = i == 8 ? "Yay bağlantı halkası koptu; servis parçası bekleniyor." : null
                }, null, null, Sessiz);
            // R-09 and R-10 sit in the private room as positions 1 and 2, leaving positions 3 and
            // 4 for the tower and the chair.
            alet["R-09"] = app.Kaydet("alet", new Kayit
            {
                ["kod"] = "R-09", ["salon_alan_id"] = ozelOda, ["tur"] = "reformer", ["konum_sira"] = 1,
                ["marka_model"] = "Balanced Body Studio Reformer", ["son_bakim_tarihi"] = Demo.Tarih(-60, -5), ["bakim_periyodu_gun"] = 90
            }, null, null, Sessiz);
            alet["R-10"] = app.Kaydet("alet", new Kayit
            {
                ["kod"] = "R-10", ["salon_alan_id"] = ozelOda, ["tur"] = "reformer", ["konum_sira"] = 2,
                ["marka_model"] = "Balanced Body Studio Reformer", ["son_bakim_tarihi"] = Demo.Tarih(-60, -5), ["bakim_periyodu_gun"] = 90
            }, null, null, Sessiz);
            // The tower is marked bakimda, with its last maintenance 95 days ago against a 90-day
            // period, so it is already 5 days past that period.
            app.Kaydet("alet", new Kayit
            {
                ["kod"] = "T-01", ["salon_alan_id"] = ozelOda, ["tur"] = "tower", ["konum_sira"] = 3,
                ["marka_model"] = "Merrithew Cadillac", ["durum"] = "bakimda",
                ["son_bakim_tarihi"] = TurkishFormat.TarihEkle(bugun, -95), ["bakim_periyodu_gun"] = 90,
                ["ariza_notu"] = "Periyodik bakım: yay seti değişimi."
            }, null, null, Sessiz);
            // The chair has a 120-day period and no durum, and its id is not kept because nothing
            // later refers to it.
            app.Kaydet("alet", new Kayit
            {
                ["kod"] = "C-01", ["salon_alan_id"] = ozelOda, ["tur"] = "chair",
                ["konum_sira"] = 4, ["marka_model"] = "Wunda Chair",
                ["son_bakim_tarihi"] = Demo.Tarih(-40, -5), ["bakim_periyodu_gun"] = 120
            }, null, null, Sessiz);

            // ------------------------------------------------------------------
            // Ders tipleri
            var ders = new Dictionary<string, long>();
            // The keys bas, orta, ileri, mat, hamile, ozel and duet must match the weekly table,
            // the beklenen ranges and the switch in EligibleMemberIds. The kategori values must
            // match the packages' gecerli_kategoriler and the switch in TryBookSeat.
            ders["bas"] = app.Kaydet("ders_tipi", new Kayit
            {
                ["ad"] = "Reformer Başlangıç", ["kategori"] = "grup_reformer", ["seviye"] = "baslangic", ["alet_turu"] = "reformer",
                ["sure_dk"] = 50, ["varsayilan_kapasite"] = 8, ["kredi_degeri"] = 1, ["min_katilimci"] = 3,
                ["egitmen_ucret_tipi"] = "kisi_basi", ["kisi_ucreti"] = 200, ["asgari_ders_ucreti"] = 800,
                ["renk"] = "#16a34a", ["aciklama"] = "Temel reformer hareketleri, nefes ve core aktivasyonu."
            }, null, null, Sessiz);
            // The sabit_arti_esik_ustu pay type carries a fixed fee, a person threshold and a
            // per-person fee. Kisi_basi types carry a per-person fee and a minimum; sabit types
            // carry only sabit_ucret.
            ders["orta"] = app.Kaydet("ders_tipi", new Kayit
            {
                ["ad"] = "Reformer Orta", ["kategori"] = "grup_reformer", ["seviye"] = "orta", ["alet_turu"] = "reformer",
                ["sure_dk"] = 50, ["varsayilan_kapasite"] = 8, ["kredi_degeri"] = 1, ["min_katilimci"] = 3,
                ["egitmen_ucret_tipi"] = "sabit_arti_esik_ustu", ["sabit_ucret"] = 900, ["kisi_esigi"] = 4, ["kisi_ucreti"] = 150,
                ["renk"] = "#2563eb"
            }, null, null, Sessiz);
            ders["ileri"] = app.Kaydet("ders_tipi", new Kayit
            {
                ["ad"] = "Reformer İleri", ["kategori"] = "grup_reformer", ["seviye"] = "ileri", ["alet_turu"] = "reformer",
                ["sure_dk"] = 50, ["varsayilan_kapasite"] = 6, ["kredi_degeri"] = 1, ["min_katilimci"] = 2,
                ["egitmen_ucret_tipi"] = "sabit", ["sabit_ucret"] = 1100, ["renk"] = "#7c3aed"
            }, null, null, Sessiz);
            ders["mat"] = app.Kaydet("ders_tipi", new Kayit
            {
                ["ad"] = "Mat Pilates", ["kategori"] = "grup_mat", ["seviye"] = "tum", ["alet_turu"] = "yok",
                ["sure_dk"] = 55, ["varsayilan_kapasite"] = 14, ["kredi_degeri"] = 1, ["min_katilimci"] = 4,
                ["egitmen_ucret_tipi"] = "kisi_basi", ["kisi_ucreti"] = 100, ["asgari_ders_ucreti"] = 600,
                ["renk"] = "#d97706"
            }, null, null, Sessiz);
            // Hamile, ozel and duet are the only types that set iptal_suresi_saat (6, 24 and 24
            // hours). The cancellation times generated for past sessions later are 26 or 3 hours
            // before the start.
            ders["hamile"] = app.Kaydet("ders_tipi", new Kayit
            {
                ["ad"] = "Hamile Pilates", ["kategori"] = "hamile", ["seviye"] = "hamile", ["alet_turu"] = "reformer",
                ["sure_dk"] = 45, ["varsayilan_kapasite"] = 4, ["kredi_degeri"] = 1, ["min_katilimci"] = 1,
                ["iptal_suresi_saat"] = 6, ["egitmen_ucret_tipi"] = "sabit", ["sabit_ucret"] = 900, ["renk"] = "#db2777",
                ["aciklama"] = "Doktor onayıyla, 2. trimesterden itibaren."
            }, null, null, Sessiz);
            // Capacity 1 with a minimum of 1 makes it a one-to-one session. Duet below needs
            // exactly 2, which matches its beklenen range of (2, 2).
            ders["ozel"] = app.Kaydet("ders_tipi", new Kayit
            {
                ["ad"] = "Özel Ders 1:1", ["kategori"] = "ozel_ders", ["seviye"] = "tum", ["alet_turu"] = "reformer",
                ["sure_dk"] = 55, ["varsayilan_kapasite"] = 1, ["kredi_degeri"] = 1, ["min_katilimci"] = 1,
                ["iptal_suresi_saat"] = 24, ["egitmen_ucret_tipi"] = "sabit", ["sabit_ucret"] = 1200, ["renk"] = "#0f766e"
            }, null, null, Sessiz);
            ders["duet"] = app.Kaydet("ders_tipi", new Kayit
            {
                ["ad"] = "Düet Reformer", ["kategori"] = "ozel_ders", ["seviye"] = "tum", ["alet_turu"] = "reformer",
                ["sure_dk"] = 55, ["varsayilan_kapasite"] = 2, ["kredi_degeri"] = 1, ["min_katilimci"] = 2,
                ["iptal_suresi_saat"] = 24, ["egitmen_ucret_tipi"] = "sabit", ["sabit_ucret"] = 1500, ["renk"] = "#0891b2"
            }, null, null, Sessiz);

            // ------------------------------------------------------------------
            // Eğitmenler
            var egitmen = new Dictionary<string, long>();
            // The trainer keys used by the weekly table and the measurements are zeynep, ayse, can
            // and merve. This first trainer is the only one linked to a login user.
            egitmen["zeynep"] = app.Kaydet("egitmen", new Kayit
            {
                ["ad_soyad"] = "Zeynep Arslan", ["telefon"] = Demo.Telefon(), ["eposta"] = "zeynep.arslan@ornek.com",
                ["kullanici_id"] = egitmenK, ["calisma_tipi"] = "serbest_meslek", ["stopaj_orani"] = 20, ["kdv_mukellefi"] = 0, ["iban"] = Demo.Iban(),
                ["uzmanliklar"] = "reformer,hamile,klinik", ["belge_bitis_tarihi"] = TurkishFormat.TarihEkle(bugun, 45), ["renk"] = "#be185d", ["aktif"] = 1
            }, null, null, Sessiz);
            egitmen["ayse"] = app.Kaydet("egitmen", new Kayit
            {
                ["ad_soyad"] = "Ayşe Demir", ["telefon"] = Demo.Telefon(), ["eposta"] = "ayse.demir@ornek.com",
                ["calisma_tipi"] = "bordrolu", ["stopaj_orani"] = 0, ["iban"] = Demo.Iban(), ["uzmanliklar"] = "mat,yoga",
                ["belge_bitis_tarihi"] = TurkishFormat.TarihEkle(bugun, 420), ["renk"] = "#d97706", ["aktif"] = 1
            }, null, null, Sessiz);
            // The only trainer with ucret_ozel_kural = 1, plus personal fixed and per-person fees,
            // and the only one marked kdv_mukellefi = 1.
            egitmen["can"] = app.Kaydet("egitmen", new Kayit
            {
                ["ad_soyad"] = "Can Öztürk", ["telefon"] = Demo.Telefon(), ["eposta"] = "can.ozturk@ornek.com",
                ["calisma_tipi"] = "serbest_meslek", ["stopaj_orani"] = 20, ["kdv_mukellefi"] = 1, ["iban"] = Demo.Iban(), ["uzmanliklar"] = "reformer,fonksiyonel",
                ["belge_bitis_tarihi"] = TurkishFormat.TarihEkle(bugun, 200), ["ucret_ozel_kural"] = 1, ["sabit_ucret_ozel"] = 1000, ["kisi_ucreti_ozel"] = 230, ["renk"] = "#2563eb", ["aktif"] = 1
            }, null, null, Sessiz);
            // Document expiry 25 days from today. Together with the first trainer's 45 days, this
            // gives two certificates close to expiring.
            egitmen["merve"] = app.Kaydet("egitmen", new Kayit
            {
                ["ad_soyad"] = "Merve Şahin", ["telefon"] = Demo.Telefon(), ["eposta"] = "merve.sahin@ornek.com",
                ["calisma_tipi"] = "sirket_faturali", ["stopaj_orani"] = 0, ["iban"] = Demo.Iban(), ["uzmanliklar"] = "hamile,mat,reformer",
                ["belge_bitis_tarihi"] = TurkishFormat.TarihEkle(bugun, 25), ["renk"] = "#db2777", ["aktif"] = 1
            }, null, null, Sessiz);

            // ------------------------------------------------------------------
            // Paketler
            var paketler = new Dictionary<string, PaketBilgi>();
            // Saves a package and records its id, price and category list under the short key k.
            // Price and categories are read from v, the argument as passed in.
            void RegisterPackage(string k, Kayit v)
            {
                var d = v.Kopya();
                // Defaults kdv_orani to 20 and aktif to 1 only when the definition does not set
                // them; no definition below sets either.
                if (!d.ContainsKey("kdv_orani")) d["kdv_orani"] = 20;
                if (!d.ContainsKey("aktif")) d["aktif"] = 1;
                paketler[k] = new PaketBilgi { Id = app.Kaydet("paket", d, null, null, Sessiz), Fiyat = v.Ondalik("fiyat"), Kategoriler = v.Metin("gecerli_kategoriler") };
            }
            // The 8-lesson reformer package has a weekly limit of 3, while the 12-lesson one sets
            // 0. TryBookSeat does not renew after errors mentioning haftalık.
            RegisterPackage("r8", new Kayit { ["ad"] = "8 Ders Reformer", ["tur"] = "seans_paketi", ["seans_adedi"] = 8, ["gecerlilik_gun"] = 45, ["fiyat"] = 7200, ["gecerli_kategoriler"] = "grup_reformer", ["haftalik_limit"] = 3, ["aylik_ucretsiz_gec_iptal"] = 1, ["dondurma_hakki_gun"] = 10, ["dondurma_adedi"] = 1 });
            RegisterPackage("r12", new Kayit { ["ad"] = "12 Ders Reformer", ["tur"] = "seans_paketi", ["seans_adedi"] = 12, ["gecerlilik_gun"] = 60, ["fiyat"] = 9900, ["gecerli_kategoriler"] = "grup_reformer", ["haftalik_limit"] = 0, ["aylik_ucretsiz_gec_iptal"] = 1, ["dondurma_hakki_gun"] = 14, ["dondurma_adedi"] = 1 });
            RegisterPackage("r4", new Kayit { ["ad"] = "4 Ders Reformer", ["tur"] = "seans_paketi", ["seans_adedi"] = 4, ["gecerlilik_gun"] = 30, ["fiyat"] = 3900, ["gecerli_kategoriler"] = "grup_reformer", ["aylik_ucretsiz_gec_iptal"] = 0, ["dondurma_hakki_gun"] = 0, ["dondurma_adedi"] = 0 });
            RegisterPackage("mat", new Kayit { ["ad"] = "Aylık Sınırsız Mat", ["tur"] = "sureli_uyelik", ["seans_adedi"] = 0, ["gecerlilik_gun"] = 30, ["fiyat"] = 2800, ["gecerli_kategoriler"] = "grup_mat", ["haftalik_limit"] = 3, ["aylik_ucretsiz_gec_iptal"] = 1, ["dondurma_hakki_gun"] = 7, ["dondurma_adedi"] = 1 });
            // Lists both hamile and grup_mat, so a pregnant member with this package is also
            // eligible for mat sessions.
            RegisterPackage("hamile", new Kayit { ["ad"] = "Hamile Pilates 8 Ders", ["tur"] = "seans_paketi", ["seans_adedi"] = 8, ["gecerlilik_gun"] = 60, ["fiyat"] = 6800, ["gecerli_kategoriler"] = "hamile,grup_mat", ["aylik_ucretsiz_gec_iptal"] = 2, ["dondurma_hakki_gun"] = 21, ["dondurma_adedi"] = 2 });
            RegisterPackage("ozel", new Kayit { ["ad"] = "10 Ders Özel / Düet", ["tur"] = "ozel_ders", ["seans_adedi"] = 10, ["gecerlilik_gun"] = 90, ["fiyat"] = 14500, ["gecerli_kategoriler"] = "ozel_ders", ["aylik_ucretsiz_gec_iptal"] = 1, ["dondurma_hakki_gun"] = 14, ["dondurma_adedi"] = 1 });
            // Trial package sold to two candidates; it covers both group reformer and group mat
            // categories.
            RegisterPackage("deneme", new Kayit { ["ad"] = "Deneme Dersi", ["tur"] = "deneme_dersi", ["seans_adedi"] = 1, ["gecerlilik_gun"] = 14, ["fiyat"] = 600, ["gecerli_kategoriler"] = "grup_reformer,grup_mat", ["aylik_ucretsiz_gec_iptal"] = 0, ["dondurma_hakki_gun"] = 0, ["dondurma_adedi"] = 0 });
            RegisterPackage("tek", new Kayit { ["ad"] = "Tek Ders Reformer", ["tur"] = "tek_ders", ["seans_adedi"] = 1, ["gecerlilik_gun"] = 7, ["fiyat"] = 1100, ["gecerli_kategoriler"] = "grup_reformer", ["aylik_ucretsiz_gec_iptal"] = 0, ["dondurma_hakki_gun"] = 0, ["dondurma_adedi"] = 0 });

            // ------------------------------------------------------------------
            // Üyeler — 26 aktif üye, planlı paket satışlarıyla
            // ------------------------------------------------------------------
            var planlar = new List<PlanUye>();
            // Aktif üyeler — 11'i 12 derslik paketle
            for (int i = 0; i < 9; i++) planlar.Add(Uye("baslangic", 0, i % 3 == 0 ? "r12" : "r8", -(int)Demo.Sayi(12, 40), i % 3 == 1 ? "taksit" : "pesin"));
            // Intermediate members 9–18 alternate r12 on even and r8 on odd loop counters, and buy
            // in installments when the counter is divisible by 4 (0, 4 and 8).
            for (int i = 0; i < 10; i++) planlar.Add(Uye("orta", 0, i % 2 == 0 ? "r12" : "r8", -(int)Demo.Sayi(10, 45), i % 4 == 0 ? "taksit" : "pesin"));
            // Advanced members are indices 19–21. Index 22 is a pregnant intermediate member, 23 a
            // pregnant beginner, and 24–25 buy private packages.
            for (int i = 0; i < 3; i++) planlar.Add(Uye("ileri", 0, "r12", -(int)Demo.Sayi(15, 40), "pesin"));
            planlar.Add(Uye("orta", 1, "hamile", -35, "taksit"));                     // hamile üye
            planlar.Add(Uye("baslangic", 1, "hamile", -18, "pesin"));
            planlar.Add(Uye("orta", 0, "ozel", -40, "taksit"));                       // özel ders
            planlar.Add(Uye("orta", 0, "ozel", -30, "pesin"));

            // Yedek 8 derslik paket  —  önceden satılmış
            foreach (int idx in new[] { 0, 4, 9, 13 })
                planlar[idx].Paketler.Insert(0, new() { Anahtar = "r8", DayOffset = -95, Odeme = "pesin" });

            // Aktif üyelerin bir kısmına ikinci satın alma: aylık mat üyeliği
            foreach (int idx in new[] { 2, 5, 11, 14, 20 })
                planlar[idx].Paketler.Add(new() { Anahtar = "mat", DayOffset = -(int)Demo.Sayi(5, 25), Odeme = "pesin" });

            // Seven entries picked by i % 7, so instagram and tavsiye each appear twice in the
            // cycle.
            string[] kaynaklar = { "instagram", "tavsiye", "google", "yuruyerek", "instagram", "tavsiye", "kurumsal" };
            var uyeler = new List<UyeBilgi>();
            // Bu üyelerin son paketi 48-56 gün önce taksitle satılmıştır
            int[] sonPaketDizinleri = { 4, 13, 22 };
            // Runs after the r8 inserts and mat additions. Indices 4, 13 and 22 receive no mat
            // purchase, so [^1] is still their main package. Adding a later purchase to these
            // indices would move this edit onto it.
            foreach (int i in sonPaketDizinleri)
            {
                var p = planlar[i].Paketler[^1];
                // Pushes the sale 48–56 days back as an installment sale. Its instalments then
                // fall due by today and are picked up by the collection step near the end.
                p.DayOffset = -(int)Demo.Sayi(48, 56);
                p.Odeme = "taksit";
            }
            // 9. üyenin ilk paketi 32 gün önce satılmıştır
            planlar[8].Paketler[0].DayOffset = -32;
            // Indices 22 and 23 get fixed names instead of Demo.AdSoyad.
            var iptalUyeAdlari = new Dictionary<int, string> { [22] = "Derya Aydın", [23] = "Seda Korkmaz" };

            // Member i is appended to uyeler in the same order as the plans. Later lookups such as
            // uyeler[3], uyeler[12], uyeler[16] and sonPaketDizinleri rely on index i meaning the
            // same member here and there.
            for (int i = 0; i < planlar.Count; i++)
            {
                var pl = planlar[i];
                string adSoyad = iptalUyeAdlari.TryGetValue(i, out var isim) ? isim : Demo.AdSoyad();
                long uid = app.Kaydet("uye", new Kayit
                {
                    ["ad_soyad"] = adSoyad, ["telefon"] = Demo.Telefon(), ["eposta"] = Demo.Eposta(adSoyad),
                    ["dogum_tarihi"] = i == 6 ? Saat.Bugun.AddYears(-34).ToString("yyyy-MM-dd", Inv) : Demo.Tarih(-18250, -8030),
                    ["durum"] = "aktif", ["seviye"] = pl.Seviye, ["hamile"] = pl.Hamile,
                    ["tercih_alet_id"] = i switch { 0 => alet["R-01"], 10 => alet["R-05"], 19 => alet["R-02"], _ => null },
                    ["kaynak"] = kaynaklar[i % kaynaklar.Length], ["kvkk_aydinlatma"] = 1,
                    ["kvkk_acik_riza"] = (i == 7 || i == 18) ? 0 : 1, // 8. ve 19. üyelerde KVKK açık rızası kasten yok (uyarı gözükür)
                    ["iys_izin"] = i % 3 == 0 ? 0 : 1, ["notlar"] = i == 10 ? "Sabah derslerini tercih ediyor." : null
                }, null, null, Sessiz);
                // Each package sold to the member adds its categories to this object below, which
                // decides the lessons it can be booked into.
                var ui = new UyeBilgi { Id = uid, Seviye = pl.Seviye, Hamile = pl.Hamile, Hareketsiz = i == 8 };
                uyeler.Add(ui);
                foreach (var p in pl.Paketler)
                {
                    var pi = paketler[p.Anahtar];
                    string satisTarihi = TurkishFormat.TarihEkle(bugun, p.DayOffset);
                    // The 5% line discount applies only to r12 lines of members whose index is
                    // divisible by 5. That gives members 0, 15 and 20; member 0's inserted r8 and
                    // member 20's mat purchase do not qualify.
                    int indirim = (p.Anahtar == "r12" && i % 5 == 0) ? 5 : 0;
                    string odemeAraci = Demo.Sec("kredi_karti", "kredi_karti", "nakit", "havale_eft");
                    // Only sales more than 7 days old get an invoice number: GIB, the current
                    // year, and a random number zero-padded to 9 digits.
                    string fatura = p.DayOffset < -7 ? $"GIB{Saat.Simdi.Year}" + Demo.Sayi(1000, 99999).ToString(Inv).PadLeft(9, '0') : null;
                    // Down payment is 25% rounded by Yuz only for installment sales, otherwise 0.
                    // For example, r8 at 7200 gives 1800. Every sale sets 3 installments and a
                    // first due date 30 days after the sale.
                    app.Kaydet("satis", new Kayit
                    {
                        ["tarih"] = satisTarihi, ["uye_id"] = uid, ["satis_temsilcisi"] = resepsiyonK,
                        ["durum"] = "onaylandi", ["odeme_sekli"] = p.Odeme,
                        ["pesinat"] = p.Odeme == "taksit" ? Yuz(pi.Fiyat * 0.25m) : 0m, ["taksit_sayisi"] = 3,
                        ["ilk_taksit_tarihi"] = TurkishFormat.TarihEkle(satisTarihi, 30),
                        ["indirim_tutari"] = 0, ["fatura_no"] = fatura, ["tahsil_edildi"] = 1, ["odeme_araci"] = odemeAraci
                    }, null, new[]
                    {
                        new Kayit { ["paket_id"] = pi.Id, ["miktar"] = 1, ["birim_fiyat"] = pi.Fiyat, ["indirim_yuzde"] = indirim, ["kdv_orani"] = 20 }
                    }, Sessiz);
                    // Splits the package's category string on commas, so the hamile package adds
                    // both hamile and grup_mat.
                    foreach (string d in pi.Kategoriler.Split(','))
                        ui.CategorySet.Add(d);
                }
            }

            // Adaylar (deneme planlı / yeni)
            var adaylar = new List<long>();
            // Three candidates: two sold a trial lesson 9 and 1 days ago, and one new with no
            // sale. Only the nullable day offset decides whether a sale is written.
            foreach (var (plan, takip) in new (int? deneme, string d)[] { (-9, "deneme_planlandi"), (-1, "deneme_planlandi"), (null, "yeni") })
            {
                string adSoyad = Demo.AdSoyad();
                long uid = app.Kaydet("uye", new Kayit
                {
                    ["ad_soyad"] = adSoyad, ["telefon"] = Demo.Telefon(), ["eposta"] = Demo.Eposta(adSoyad),
                    ["durum"] = "aday", ["seviye"] = "baslangic",
                    ["kaynak"] = Demo.Sec("instagram", "google", "tavsiye"), ["aday_takip"] = takip,
                    ["kvkk_aydinlatma"] = 1, ["kvkk_acik_riza"] = 0,
                    ["notlar"] = "Bel ağrısı için pilatese başlamak istiyor."
                }, null, null, Sessiz);
                adaylar.Add(uid);
                // Candidates with a trial sale join uyeler after the 26 planned members, with only
                // grup_reformer, so they can be booked into beginner reformer lessons.
                if (plan is int pg)
                {
                    // Deneme dersi satışı
                    app.Kaydet("satis", new Kayit
                    {
                        ["tarih"] = TurkishFormat.TarihEkle(bugun, pg), ["uye_id"] = uid, ["satis_temsilcisi"] = resepsiyonK,
                        ["durum"] = "onaylandi", ["odeme_sekli"] = "pesin", ["tahsil_edildi"] = 1, ["odeme_araci"] = "kredi_karti"
                    }, null, new[] { new Kayit { ["paket_id"] = paketler["deneme"].Id, ["miktar"] = 1, ["birim_fiyat"] = paketler["deneme"].Fiyat, ["indirim_yuzde"] = 0, ["kdv_orani"] = 20 } }, Sessiz);
                    // Aday da reformer derslerine yazılabilsin diye listeye eklenir
                    uyeler.Add(new UyeBilgi { Id = uid, Seviye = "baslangic", CategorySet = { "grup_reformer" }, Aday = true });
                }
            }

            // Yeni adaya taslak teklif
            app.Kaydet("satis", new Kayit
            {
                ["tarih"] = bugun, ["uye_id"] = adaylar[2], ["satis_temsilcisi"] = resepsiyonK,
                ["durum"] = "taslak", ["odeme_sekli"] = "taksit", ["pesinat"] = 2000, ["taksit_sayisi"] = 2,
                ["aciklama"] = "Deneme sonrası teklif; üye onayı bekleniyor."
            }, null, new[] { new Kayit { ["paket_id"] = paketler["r8"].Id, ["miktar"] = 1, ["birim_fiyat"] = paketler["r8"].Fiyat, ["indirim_yuzde"] = 5, ["kdv_orani"] = 20 } }, Sessiz);

            // Şehir dışına taşınıp pasife alınan üye
            string cikanAd = Demo.AdSoyad();
            // Created as aktif so its old sale can be approved, then switched to pasif below. It
            // is never added to uyeler, so it gets no bookings.
            long cikan = app.Kaydet("uye", new Kayit
            {
                ["ad_soyad"] = cikanAd, ["telefon"] = Demo.Telefon(), ["eposta"] = Demo.Eposta(cikanAd),
                ["durum"] = "aktif", ["seviye"] = "orta", ["kaynak"] = "tavsiye",
                ["kvkk_aydinlatma"] = 1, ["kvkk_acik_riza"] = 1
            }, null, null, Sessiz);
            // Sold 160 days ago at a birim_fiyat of 6500, below the package's current 7200.
            app.Kaydet("satis", new Kayit
            {
                ["tarih"] = TurkishFormat.TarihEkle(bugun, -160), ["uye_id"] = cikan, ["satis_temsilcisi"] = resepsiyonK,
                ["durum"] = "onaylandi", ["odeme_sekli"] = "pesin", ["tahsil_edildi"] = 1, ["odeme_araci"] = "nakit"
            }, null, new[] { new Kayit { ["paket_id"] = paketler["r8"].Id, ["miktar"] = 1, ["birim_fiyat"] = 6500, ["indirim_yuzde"] = 0, ["kdv_orani"] = 20 } }, Sessiz);
            // Passing cikan as the record id makes this call update the existing member instead of
            // creating one.
            app.Kaydet("uye", new Kayit { ["durum"] = "pasif", ["notlar"] = "Şehir dışına taşındı." }, cikan, null, Sessiz);

            // Geçmiş bir seyahat dondurması
            long aktifUyelik = app.Db.DegerTam("SELECT `id` FROM `uyelik` WHERE `uye_id` = ? AND `durum` != 'iptal' ORDER BY `id` DESC LIMIT 1", uyeler[12].Id);
            if (aktifUyelik != 0)
                app.Kaydet("dondurma", new Kayit
                {
                    ["uyelik_id"] = aktifUyelik, ["baslangic_tarihi"] = TurkishFormat.TarihEkle(bugun, -20), ["bitis_tarihi"] = TurkishFormat.TarihEkle(bugun, -11),
                    ["neden"] = "seyahat", ["durum"] = "onaylandi", ["aciklama"] = "Yurt dışı iş seyahati."
                }, null, null, Sessiz);

            // ------------------------------------------------------------------
            // Haftalık ders programı: üç hafta önceki hafta kurulur, sonra sistemin
            // haftayı kopyala özelliğiyle çoğaltılır
            // ------------------------------------------------------------------
            string buHafta = SessionRules.HaftaBasi(bugun);
            // The template week starts three weeks before the current week's start. HaftaKopyala
            // then receives it with an argument of 4.
            string oncekiHafta = TurkishFormat.TarihEkle(buHafta, -21);

            // kurallar: (gün, saat, tip, salon, eğitmen)
            (int d, string t, string k, long s, string e)[] weekly =
            {
                (1, "08:00", "bas", salon, "zeynep"), (1, "10:00", "mat", matSalonu, "ayse"),
                (1, "18:00", "orta", salon, "zeynep"), (1, "19:00", "bas", salon, "can"), (1, "20:00", "mat", matSalonu, "merve"),
                (2, "09:00", "hamile", salon, "merve"), (2, "12:00", "ozel", ozelOda, "zeynep"),
                (2, "18:00", "ileri", salon, "can"), (2, "19:00", "orta", salon, "zeynep"),
                (3, "08:00", "bas", salon, "zeynep"), (3, "10:00", "mat", matSalonu, "ayse"),
                (3, "18:00", "orta", salon, "can"), (3, "19:30", "duet", ozelOda, "merve"), (3, "20:00", "mat", matSalonu, "ayse"),
                (4, "09:00", "hamile", salon, "merve"), (4, "18:00", "bas", salon, "can"), (4, "19:00", "ileri", salon, "zeynep"),
                (5, "08:00", "orta", salon, "zeynep"), (5, "10:00", "mat", matSalonu, "ayse"), (5, "18:00", "bas", salon, "can"),
                (6, "10:00", "orta", salon, "zeynep"), (6, "11:00", "bas", salon, "can"), (6, "12:00", "mat", matSalonu, "ayse"),
                (7, "10:00", "mat", matSalonu, "merve"), (7, "11:00", "bas", salon, "can"), (7, "12:00", "ozel", ozelOda, "zeynep")
            };
            // Tuple fields follow the existing comment's order. Day 1 is the week's first day
            // itself, because the date is oncekiHafta plus d - 1 days.
            foreach (var (d, t, k, s, e) in weekly)
                app.Kaydet("ders_seans", new Kayit
                {
                    ["tarih"] = TurkishFormat.TarihEkle(oncekiHafta, d - 1), ["baslangic_saati"] = t, ["ders_tipi_id"] = ders[k],
                    ["salon_alan_id"] = s, ["egitmen_id"] = egitmen[e], ["durum"] = "planli"
                }, null, null, Sessiz);
            SessionRules.HaftaKopyala(app, oncekiHafta, 4);

            // ------------------------------------------------------------------
            // Katılacak üyeleri belirleme, rezervasyon ve yoklama
            // ------------------------------------------------------------------
            var anahtarlar = ders.ToDictionary(kv => kv.Value, kv => kv.Key);
            var beklenen = new Dictionary<string, (int min, int max)>
            {
                // Target number of bookings per session type. A random target is drawn between min
                // and max for each session.
                ["bas"] = (2, 6), ["orta"] = (2, 6), ["ileri"] = (2, 4), ["mat"] = (3, 7),
                ["hamile"] = (1, 2), ["ozel"] = (1, 1), ["duet"] = (2, 2)
            };
            // Counts renewals per member. TryBookSeat stops selling after 2, which caps generated
            // renewal sales.
            var yenileme = new Dictionary<long, int>(); // üye başına paket yenileme sayısı
            // Id to candidate flag, covering every entry in uyeler, including the two trial
            // candidates.
            var adayMi = uyeler.ToDictionary(u => u.Id, u => u.Aday);

            // Ders türüne uygun üyeler
            List<long> EligibleMemberIds(string d)
            {
                var liste = new List<long>();
                foreach (var u in uyeler)
                {
                    if (u.Hareketsiz) continue; // hareketsiz üye derslere yazılmaz
                    // Rank from SessionRules.SeviyeSira. Intermediate lessons need rank 2 or more
                    // and advanced lessons 3 or more, in addition to the grup_reformer category.
                    int s = SessionRules.SeviyeSira[u.Seviye];
                    bool uygun = d switch
                    {
                        "bas" => u.CategorySet.Contains("grup_reformer"),
                        "orta" => u.CategorySet.Contains("grup_reformer") && s >= 2,
                        "ileri" => u.CategorySet.Contains("grup_reformer") && s >= 3,
                        "mat" => u.CategorySet.Contains("grup_mat"),
                        "hamile" => u.CategorySet.Contains("hamile") && u.Hamile != 0,
                        "ozel" or "duet" => u.CategorySet.Contains("ozel_ders"),
                        _ => false
                    };
                    if (uygun) liste.Add(u.Id);
                }
                return liste;
            }

            // Rezervasyon girişi (sistemi kullanıyoruz — kurallar birebir uygulanıyor)
            long? TryBookSeat(long seansId, long uyeId, string kaynak, bool yenilebilir)
            {
                // Returns the new booking id, or null when the booking is refused. A refusal
                // mentioning a package may trigger one renewal sale and a single retry.
                try
                {
                    return app.Kaydet("rezervasyon", new Kayit
                    {
                        ["ders_seans_id"] = seansId, ["uye_id"] = uyeId, ["durum"] = "rezerve", ["kaynak"] = kaynak
                    }, null, null, Sessiz);
                }
                catch (DogrulamaHatasi) { return null; }
                catch (Hata e)
                {
                    // Paket/üyelik tükenmiş bir üye gerçek hayatta aynen böyle dener: resepsiyon paket
                    // satar, ders kaydı tekrar oluşturulur.
                    if (yenilebilir && !adayMi.GetValueOrDefault(uyeId) && yenileme.GetValueOrDefault(uyeId) < 2
                        && e.Message.Contains("paket") && !e.Message.Contains("haftalık") && !e.Message.Contains("dondurul")
                        && Demo.Olasilik(80))
                    {
                        // Reads the session and its type's category to choose the renewal package.
                        // Unknown categories fall back to r12.
                        var seans = app.Bul("ders_seans", seansId)!;
                        string kat = app.Db.DegerMetin("SELECT `kategori` FROM `ders_tipi` WHERE `id` = ?", seans.Tam("ders_tipi_id"))!;
                        // r12 is listed twice against one r8, weighting the choice toward r12.
                        string reformerPaket = Demo.Sec("r8", "r12", "r12");
                        string anahtar = kat switch { "grup_reformer" => reformerPaket, "grup_mat" => "mat", "hamile" => "hamile", "ozel_ders" => "ozel", _ => "r12" };
                        var pi = paketler[anahtar];
                        // The renewal sale is dated 0–2 days before the session. If that date is
                        // not earlier than today, it is clamped to today, so no sale lands in the
                        // future. This relies on date strings sorting in date order.
                        string t = TurkishFormat.TarihEkle(SessionRules.Gun(seans["tarih"]), -(int)Demo.Sayi(0, 2));
                        if (string.CompareOrdinal(bugun, t) <= 0) t = bugun;
                        // Only r12 (9900) and the private package (14500) are above 9000, so only
                        // they can be sold in installments here. The down payment below is 30%
                        // rounded by Yuz; for example, 9900 gives 2970 and then 3000.
                        string odeme = pi.Fiyat > 9000 && Demo.Olasilik(50) ? "taksit" : "pesin";
                        string arac = Demo.Sec("kredi_karti", "kredi_karti", "havale_eft");
                        app.Kaydet("satis", new Kayit
                        {
                            ["tarih"] = t, ["uye_id"] = uyeId, ["satis_temsilcisi"] = resepsiyonK,
                            ["durum"] = "onaylandi", ["odeme_sekli"] = odeme,
                            ["pesinat"] = Yuz(pi.Fiyat * 0.3m), ["taksit_sayisi"] = 3, ["ilk_taksit_tarihi"] = TurkishFormat.TarihEkle(t, 30),
                            ["tahsil_edildi"] = 1, ["odeme_araci"] = arac, ["aciklama"] = "Paket yenileme"
                        }, null, new[] { new Kayit { ["paket_id"] = pi.Id, ["miktar"] = 1, ["birim_fiyat"] = pi.Fiyat, ["indirim_yuzde"] = 0, ["kdv_orani"] = 20 } }, Sessiz);
                        yenileme[uyeId] = yenileme.GetValueOrDefault(uyeId) + 1;
                        // Retries with yenilebilir set to false, so a second package error returns
                        // null instead of selling again; the recursion is at most one level deep.
                        return TryBookSeat(seansId, uyeId, kaynak, false);
                    }
                    return null;
                }
            }

            // Gelecekteki ilk orta seviye derse 9 rezervasyon denenir
            var tumSeanslar = app.Listele("ders_seans", new Kosul(), "tarih ASC, baslangic_saati ASC");
            foreach (var ilk in tumSeanslar)
            {
                // Skips everything except the first intermediate session dated strictly after
                // today. The break at the end stops after that one session.
                if (anahtarlar[ilk.Tam("ders_tipi_id")] != "orta" || string.CompareOrdinal(ilk.Metin("tarih"), bugun) <= 0) continue;
                var yedek = EligibleMemberIds("orta");
                Demo.Karistir(yedek);
                int gonderilen = 0;
                foreach (long y in yedek)
                {
                    if (TryBookSeat(ilk.Id, y, Demo.Sec("whatsapp", "resepsiyon", "telefon"), true) != null) gonderilen++;
                    // Stops after 9 successful bookings. Orta's default capacity is 8, so this
                    // session is pushed past its capacity.
                    if (gonderilen >= 9) break;
                }
                break;
            }

            // Taken once before booking, so the 3-hour cut-off for past sessions below uses the
            // same moment throughout.
            var simdi = SessionRules.Simdi();
            foreach (var seans in tumSeanslar)
            {
                string anahtar = anahtarlar.GetValueOrDefault(seans.Tam("ders_tipi_id"), "bas");
                var (min, max) = beklenen[anahtar];
                // For example, an advanced session draws a target between 2 and 4. The existing
                // count includes rezerve and bekleme rows, so the session pre-filled above with 9
                // bookings is left at that level.
                int hedef = (int)Demo.Sayi(min, max);
                var uygunlar = EligibleMemberIds(anahtar);
                Demo.Karistir(uygunlar);
                long mevcut = app.Db.DegerTam("SELECT COUNT(*) FROM `rezervasyon` WHERE `ders_seans_id` = ? AND `durum` IN ('rezerve','bekleme')", seans.Id);
                int deneme = 0;
                foreach (long uid in uygunlar)
                {
                    if (mevcut >= hedef) break;
                    // At most 12 attempts per session, even if fewer bookings succeed, so
                    // ineligible or exhausted members cannot make the loop run through the whole
                    // list.
                    if (deneme >= 12) break; // bir derse en çok 12 deneme
                    deneme++;
                    string kaynak = Demo.Sec("resepsiyon", "resepsiyon", "whatsapp", "telefon");
                    if (TryBookSeat(seans.Id, uid, kaynak, true) != null) mevcut++;
                }
            }

            // Geçmiş derslerde bazı rezervasyonlar iptal; bir mat dersi tamamen iptal
            var gecmisSeanslar = app.Listele("ders_seans", new Kosul { ["durum"] = "planli" }, "tarih ASC, baslangic_saati ASC").Where(s => SessionRules.SeansZamani(s) < simdi.AddHours(-3)).ToList();
            // Ensures only one mat session is cancelled as a whole.
            bool matIptal = false;
            foreach (var sv in gecmisSeanslar)
            {
                var zamanV = SessionRules.SeansZamani(sv);
                var ilgili = app.Listele("rezervasyon", new Kosul { ["ders_seans_id"] = sv.Id, ["durum"] = "rezerve" });
                foreach (var r in ilgili)
                    if (Demo.Olasilik(9))
                    {
                        // İptallerin bir kısmı dersten 26 saat, kalanı 3 saat önce
                        int saat = Demo.Olasilik(55) ? 26 : 3;
                        // Each still-booked reservation of a past session has a 9% chance of being
                        // cancelled. Of those, 55% are cancelled 26 hours before the start and the
                        // rest 3 hours before.
                        app.Kaydet("rezervasyon", new Kayit { ["durum"] = "iptal", ["iptal_zamani"] = zamanV.AddHours(-saat).ToString("yyyy-MM-dd HH:mm:ss", Inv) }, r.Id, null, Sessiz);
                    }
                // The first mat session dated more than 7 days before today is cancelled. It keeps
                // durum iptal and is skipped by the attendance loop.
                if (!matIptal && anahtarlar[sv.Tam("ders_tipi_id")] == "mat" && string.CompareOrdinal(sv.Metin("tarih"), TurkishFormat.TarihEkle(bugun, -7)) < 0)
                {
                    app.Kaydet("ders_seans", new Kayit { ["durum"] = "iptal", ["iptal_nedeni"] = "En az katılımcı sayısına ulaşılmadı; üyelere WhatsApp ile bildirildi." }, sv.Id, null, Sessiz);
                    matIptal = true;
                }
            }

            // Son geçmiş ders yoklamasız bırakılır
            long sonDersId = gecmisSeanslar.Count > 0 ? gecmisSeanslar[^1].Id : 0;

            // Geçmiş dersleri tamamla: yoklama ve eğitmen notları
            bool yukseltmeYapildi = false;
            // Trainer notes, one of which is picked for roughly 20% of completed sessions.
            string[] notlar = { "Grup uyumlu, footwork serisinde yay artırıldı.", "İki üye bel hassasiyeti nedeniyle modifiye edildi.", "Yeni üyelere nefes ve neutral pelvis tekrarı yapıldı.", "Ders tempolu geçti; gelecek hafta jumpboard denenebilir." };
            foreach (var sv in gecmisSeanslar)
            {
                var s = app.Bul("ders_seans", sv.Id);
                // Re-reads the session because the list snapshot still says planli for the mat
                // session cancelled above. The last past session, sonDersId, is skipped so one
                // lesson stays without attendance.
                if (s == null || s.Metin("durum") != "planli" || s.Id == sonDersId) continue;
                var rezIdleri = new Dictionary<long, string>();
                var rezListesi = new List<long>();
                foreach (var r in app.Listele("rezervasyon", new Kosul { ["ders_seans_id"] = s.Id, ["durum"] = "rezerve" }))
                {
                    // Each remaining booking is marked attended with 90% probability, otherwise
                    // no-show.
                    rezIdleri[r.Id] = Demo.Olasilik(90) ? "katildi" : "gelmedi";
                    rezListesi.Add(r.Id);
                }
                var yukseltilenler = new List<long>();
                // Son 10 gündeki bir başlangıç dersinde ilk rezervasyonun aktif başlangıç üyesi ayrıca listelenir
                if (!yukseltmeYapildi && anahtarlar[s.Tam("ders_tipi_id")] == "bas" && rezIdleri.Count > 0 && string.CompareOrdinal(s.Metin("tarih"), TurkishFormat.TarihEkle(bugun, -10)) >= 0)
                {
                    // Happens once, in the first beginner session from the last 10 days that has
                    // bookings. The first booking in Listele's order is taken, and its member
                    // qualifies only while still a beginner with durum aktif, which excludes
                    // candidates.
                    var yukseltRez = app.Bul("rezervasyon", rezListesi[0]);
                    var yukseltUye = yukseltRez != null ? app.Bul("uye", yukseltRez.Tam("uye_id")) : null;
                    if (yukseltUye != null && yukseltUye.Metin("seviye") == "baslangic" && yukseltUye.Metin("durum") == "aktif")
                    {
                        yukseltilenler.Add(yukseltUye.Id);
                        // Forces attendance for that member so the entry in yukseltilenler matches
                        // someone who came.
                        rezIdleri[yukseltRez!.Id] = "katildi";
                        yukseltmeYapildi = true;
                    }
                }
                // Attendance and the promoted list for each session are handed to
                // SessionRules.YoklamaTamamla in one call.
                SessionRules.YoklamaTamamla(app, s.Id, rezIdleri, yukseltilenler);
                if (Demo.Olasilik(20)) app.Kaydet("ders_seans", new Kayit { ["egitmen_notu"] = Demo.Sec(notlar) }, s.Id, null, Sessiz);
            }

            // ------------------------------------------------------------------
            // Dondurmalar: bir üyede süren sağlık dondurması, bir üyede gelecek tarihli talep
            // ------------------------------------------------------------------
            var dondurulanUye = uyeler[16].Id;
            // Member 16 holds a single r8. The membership with the latest end date among aktif or
            // beklemede rows gets an approved health freeze running from 2 days ago to 7 days
            // ahead, so it is in progress today.
            long hareketsizlik = app.Db.DegerTam("SELECT `id` FROM `uyelik` WHERE `uye_id` = ? AND `durum` IN ('aktif','beklemede') ORDER BY `bitis_tarihi` DESC LIMIT 1", dondurulanUye);
            if (hareketsizlik != 0)
                app.Kaydet("dondurma", new Kayit
                {
                    ["uyelik_id"] = hareketsizlik, ["baslangic_tarihi"] = TurkishFormat.TarihEkle(bugun, -2), ["bitis_tarihi"] = TurkishFormat.TarihEkle(bugun, 7),
                    ["neden"] = "saglik", ["durum"] = "onaylandi", ["aciklama"] = "Ayak bileği burkulması; ortopedi raporu getirdi."
                }, null, null, Sessiz);
            // Member 3 holds a single r12. The freeze is only requested (talep) and starts 6 days
            // from now.
            long yazTatili = app.Db.DegerTam("SELECT `id` FROM `uyelik` WHERE `uye_id` = ? AND `durum` IN ('aktif','beklemede') ORDER BY `bitis_tarihi` DESC LIMIT 1", uyeler[3].Id);
            if (yazTatili != 0)
                app.Kaydet("dondurma", new Kayit
                {
                    ["uyelik_id"] = yazTatili, ["baslangic_tarihi"] = TurkishFormat.TarihEkle(bugun, 6), ["bitis_tarihi"] = TurkishFormat.TarihEkle(bugun, 15),
                    ["neden"] = "seyahat", ["durum"] = "talep", ["aciklama"] = "Yaz tatili; telefonla talep etti."
                }, null, null, Sessiz);

            // ------------------------------------------------------------------
            // Sağlık notları ve ölçüm geçmişi
            // ------------------------------------------------------------------
            foreach (var (uyeDizin, notu) in new (int idx, string saglik)[] {
                (0, "Bel fıtığı (L4-L5) geçmişi; derin fleksiyon ve spine twist modifiye edilmeli."),
                (22, "Hamileliğin 22. haftası; sırtüstü egzersiz süresi kısa tutulmalı, doktor onayı dosyada."),
                (10, null), (19, null),
                (5, "Sağ omuzda impingement; overhead hareketlerde ağırlık düşük."),
                (14, null) })
            {
                // Each listed member gets two measurements, 48 and 6 days ago. Height and the
                // health note, which may be null, appear only on the first.
                long uid = uyeler[uyeDizin].Id;
                long boy = Demo.Sayi(158, 178);
                decimal kilo = Demo.Ondalik(54, 82, 1);
                foreach (int geri in new[] { -48, -6 })
                {
                    long egitmenId = geri == -48 ? egitmen["zeynep"] : Demo.Sec(egitmen["zeynep"], egitmen["can"]);
                    // Only weight reuses the member's base value, minus 0.5–2.5 on the later
                    // measurement. Fat, waist and hip draw a new random base on each pass before
                    // their fixed offsets are subtracted.
                    decimal k = SessionRules.Yuvarla(kilo - (geri == -48 ? 0 : 1) * Demo.Ondalik(0.5m, 2.5m, 1), 1);
                    decimal yag = SessionRules.Yuvarla(Demo.Ondalik(22, 34, 1) - (geri == -48 ? 0 : 1.2m), 1);
                    decimal bel = SessionRules.Yuvarla(Demo.Ondalik(66, 88, 1) - (geri == -48 ? 0 : 2), 1);
                    decimal kalca = SessionRules.Yuvarla(Demo.Ondalik(92, 106, 1) - (geri == -48 ? 0 : 1), 1);
                    string postur = geri == -48
                        ? Demo.Sec("Hafif anterior pelvik tilt, omuzlar önde.", "Torakal kifoz artmış; skapula stabilizasyonu zayıf.", "Duruş dengeli, sol kalça hafif yüksek.")
                        : "Core aktivasyonu belirgin şekilde gelişti.";
                    string hedef = Demo.Sec("Bel ağrısını azaltmak", "Duruşu düzeltmek", "Kilo vermek ve sıkılaşmak", "Esneklik");
                    // The first measurement is always by the zeynep trainer; the later one is by
                    // zeynep or can.
                    app.Kaydet("olcum", new Kayit
                    {
                        ["uye_id"] = uid, ["tarih"] = TurkishFormat.TarihEkle(bugun, geri), ["egitmen_id"] = egitmenId,
                        ["boy_cm"] = geri == -48 ? boy : null, ["kilo_kg"] = k, ["yag_orani"] = yag, ["bel_cm"] = bel, ["kalca_cm"] = kalca,
                        ["postur_notu"] = postur, ["saglik_notu"] = geri == -48 ? notu : null, ["hedef"] = hedef
                    }, null, null, Sessiz);
                }
            }

            // ------------------------------------------------------------------
            // Vadesi gelmiş taksitlerin tahsilatı; üç üyede ödenmemiş ve kısmi ödeme örnekleri
            // ------------------------------------------------------------------
            var sonPaketUyeleri = sonPaketDizinleri.Select(i => uyeler[i].Id).ToList();
            // Open installments due by today whose status is planlandi, kismi or gecikti, oldest
            // due date first.
            var acikTahsilatlar = app.Listele("tahsilat", new Kosul { ["vade_tarihi <="] = bugun, ["durum"] = new[] { "planlandi", "kismi", "gecikti" } }, "vade_tarihi ASC");
            foreach (var k in acikTahsilatlar)
            {
                // Position in sonPaketUyeleri, or -1 for everyone else. Position 0 is member 4,
                // while members 13 and 22 are left unpaid.
                int dizin = sonPaketUyeleri.IndexOf(k.Tam("uye_id"));
                if (dizin >= 0)
                {
                    // İlk üyenin vadesi gelmiş taksitleri yarı yarıya ödenir
                    if (dizin == 0 && k.Ondalik("odenen_tutar") <= 0)
                        app.Kaydet("tahsilat", new Kayit { ["odenen_tutar"] = SessionRules.Yuvarla(k.Ondalik("tutar") / 2m, 2), ["odeme_tarihi"] = k["vade_tarihi"], ["odeme_sekli"] = "nakit", ["aciklama"] = k.Metin("aciklama") + " (kısmi)" }, k.Id, null, Sessiz);
                    // Member 4's instalments are half paid only when nothing has been paid yet.
                    // For example, a tutar of 1800 gets 900 recorded on the due date.
                    continue; // diğerleri ödenmemiş kalır
                }
                // Every other due installment is paid in full on its due date.
                app.Kaydet("tahsilat", new Kayit { ["odenen_tutar"] = k.Ondalik("tutar"), ["odeme_tarihi"] = k["vade_tarihi"], ["odeme_sekli"] = Demo.Sec("kredi_karti", "havale_eft", "nakit") }, k.Id, null, Sessiz);
            }

            // ------------------------------------------------------------------
            // Hakediş ve ek ödeme örneği
            // ------------------------------------------------------------------
            DateTime oncekiAy = Saat.Bugun.AddDays(1 - Saat.Bugun.Day).AddMonths(-1);
            // Payouts are first created for the previous calendar month. The start comes from
            // moving back to this month's 1st and then one month, and the end is the day before
            // the following 1st. If that call returns 0, this month's 1st through yesterday is
            // used instead.
            if (SessionRules.HakedisOlustur(app, oncekiAy.ToString("yyyy-MM-dd", Inv), oncekiAy.AddMonths(1).AddDays(-1).ToString("yyyy-MM-dd", Inv)) == 0)
                SessionRules.HakedisOlustur(app, TurkishFormat.AyBasi(), TurkishFormat.TarihEkle(bugun, -1)); // önceki ayda hakediş çıkmadıysa bu ayın başından düne kadar
            // In id order, the first payout is marked paid with an ESMM number and today's date,
            // and the second is approved with a 750 extra payment. Any further payouts keep their
            // generated state.
            var hakedisler = app.Listele("egitmen_hakedis", new Kosul(), "id ASC");
            for (int i = 0; i < hakedisler.Count; i++)
            {
                var h = hakedisler[i];
                if (i == 0)
                    app.Kaydet("egitmen_hakedis", new Kayit { ["durum"] = "odendi", ["esmm_no"] = "ESMM" + Saat.Simdi.Year + "000" + Demo.Sayi(100, 999).ToString(Inv), ["odeme_tarihi"] = bugun }, h.Id, null, Sessiz);
                else if (i == 1)
                    app.Kaydet("egitmen_hakedis", new Kayit { ["durum"] = "onaylandi", ["ek_odeme"] = 750, ["aciklama"] = "Ders ücretleri + 3 paket satış primi" }, h.Id, null, Sessiz);
            }
            // ------------------------------------------------------------------
            SessionRules.GunlukGuncelle(app, true);

            });
    }
}
