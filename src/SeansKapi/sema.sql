-- SeansKapı veritabanı şeması (SQLite). Yeni ve boş veritabanında bir kez çalıştırılır.
-- Tarihler TEXT yyyy-MM-dd, saatler TEXT HH:mm, zamanlar TEXT yyyy-MM-dd HH:mm:ss;
-- para, oran ve kredi NUMERIC; sayılar ve bayraklar (0/1) INTEGER.
-- Sanal alanlar (uye.kalan_seans, uye.paket_bitis, uye.geciken_borc, tahsilat.gecikme_gun,
-- salon_alan.calisir_alet, salon_alan.toplam_alet, alet.kullanim) kodla hesaplanır, kolon değildir.
-- Varsayılanlar yalın sabit olmalıdır (metin, sayı, NULL): platform bunları kendisi okur.

-- =====================================================================
-- Platform tabloları
-- =====================================================================

CREATE TABLE `cy_ayar` (
    `anahtar` TEXT PRIMARY KEY,
    `deger`   TEXT
);

CREATE TABLE `cy_kullanici` (
    `id`           INTEGER PRIMARY KEY AUTOINCREMENT,
    `ad_soyad`     TEXT NOT NULL,
    `eposta`       TEXT NOT NULL UNIQUE,
    `parola_ozeti` TEXT NOT NULL,
    `rol`          TEXT NOT NULL,              -- yonetici, resepsiyon, egitmen, muhasebe
    `aktif`        INTEGER NOT NULL DEFAULT 1
);

CREATE TABLE `cy_islem_kaydi` (               -- işlem günlüğü
    `id`           INTEGER PRIMARY KEY AUTOINCREMENT,
    `zaman`        TEXT,
    `kullanici_id` INTEGER,
    `islem`        TEXT,                       -- ekle, guncelle, sil, goruntule
    `tablo`        TEXT,
    `kayit_id`     INTEGER,
    `aciklama`     TEXT
);

CREATE TABLE `cy_tablo` (
    `tablo`   TEXT PRIMARY KEY,
    `baslik`  TEXT,                            -- menüdeki ad
    `gorunum` TEXT                             -- kaydın görünen adını veren kolon
);

CREATE TABLE `cy_secim` (
    `tablo`  TEXT,
    `alan`   TEXT,
    `deger`  TEXT,
    `etiket` TEXT,
    `sira`   INTEGER,
    PRIMARY KEY (`tablo`, `alan`, `deger`)
);

CREATE TABLE `cy_belge` (
    `kod`   TEXT PRIMARY KEY,
    `tablo` TEXT,
    `ad`    TEXT
);

CREATE TABLE `cy_rol_izin` (
    `rol`   TEXT,
    `tablo` TEXT,
    `oku`   INTEGER,
    `yaz`   INTEGER,
    PRIMARY KEY (`rol`, `tablo`)
);

-- =====================================================================
-- Salon ve aletler
-- =====================================================================

CREATE TABLE `salon_alan` (
    `id`             INTEGER PRIMARY KEY AUTOINCREMENT,
    `ad`             TEXT NOT NULL,
    `kapasite_kisi`  INTEGER,                  -- aletsiz derslerde kapasite
    `yerlesim_sutun` INTEGER,                  -- yerleşim planı sütun sayısı (0 = 4)
    `olusturma`      TEXT,
    `olusturan_id`   INTEGER
);

CREATE TABLE `alet` (
    `id`                 INTEGER PRIMARY KEY AUTOINCREMENT,
    `kod`                TEXT NOT NULL,        -- R-01, T-01, C-01
    `salon_alan_id`      INTEGER REFERENCES `salon_alan`(`id`),
    `tur`                TEXT,                 -- reformer, tower, chair
    `konum_sira`         INTEGER,
    `durum`              TEXT DEFAULT 'aktif', -- aktif, arizali, bakimda, kullanim_disi
    `marka_model`        TEXT,
    `son_bakim_tarihi`   TEXT,
    `bakim_periyodu_gun` INTEGER,
    `ariza_notu`         TEXT,
    `olusturma`          TEXT,
    `olusturan_id`       INTEGER
);

-- =====================================================================
-- Üyeler
-- =====================================================================

CREATE TABLE `uye` (
    `id`                      INTEGER PRIMARY KEY AUTOINCREMENT,
    `uye_no`                  TEXT,            -- tetikleyici verir: U00001
    `ad_soyad`                TEXT NOT NULL,
    `telefon`                 TEXT,
    `eposta`                  TEXT,
    `dogum_tarihi`            TEXT,
    `durum`                   TEXT DEFAULT 'aktif',      -- aktif, aday, pasif, kara_liste
    `seviye`                  TEXT DEFAULT 'baslangic',  -- baslangic, orta, ileri
    `hamile`                  INTEGER DEFAULT 0,
    `tercih_alet_id`          INTEGER REFERENCES `alet`(`id`) ON DELETE SET NULL,
    `kaynak`                  TEXT,            -- pazarlama kaynağı
    `aday_takip`              TEXT,
    `kvkk_aydinlatma`         INTEGER DEFAULT 0,
    `kvkk_acik_riza`          INTEGER DEFAULT 0,
    `iys_izin`                INTEGER DEFAULT 0,
    `notlar`                  TEXT,
    `saglik_uyarisi`          INTEGER DEFAULT 0,         -- ölçümde sağlık notu var
    `rezervasyon_engel_bitis` TEXT,            -- gelmeme cezası bitişi
    `olusturma`               TEXT,
    `olusturan_id`            INTEGER
);

CREATE TRIGGER `uye_no_ata` AFTER INSERT ON `uye`
FOR EACH ROW WHEN NEW.`uye_no` IS NULL
BEGIN
    UPDATE `uye` SET `uye_no` = printf('U%05d', NEW.`id`) WHERE `id` = NEW.`id`;
END;

-- =====================================================================
-- Dersler ve eğitmenler
-- =====================================================================

CREATE TABLE `ders_tipi` (
    `id`                  INTEGER PRIMARY KEY AUTOINCREMENT,
    `ad`                  TEXT NOT NULL,
    `kategori`            TEXT,                -- grup_reformer, grup_mat, hamile, ozel_ders
    `seviye`              TEXT DEFAULT 'tum',  -- baslangic, orta, ileri, hamile, tum
    `alet_turu`           TEXT,                -- reformer, tower, chair, yok
    `sure_dk`             INTEGER,
    `varsayilan_kapasite` INTEGER,
    `kredi_degeri`        NUMERIC DEFAULT 1,   -- bir rezervasyonun harcadığı kredi
    `min_katilimci`       INTEGER,
    `iptal_suresi_saat`   INTEGER,             -- boşsa ayardaki değer
    `egitmen_ucret_tipi`  TEXT,                -- sabit, kisi_basi, sabit_arti_esik_ustu
    `sabit_ucret`         NUMERIC,
    `kisi_ucreti`         NUMERIC,
    `kisi_esigi`          INTEGER,
    `asgari_ders_ucreti`  NUMERIC,
    `renk`                TEXT,
    `aciklama`            TEXT,
    `aktif`               INTEGER DEFAULT 1,
    `olusturma`           TEXT,
    `olusturan_id`        INTEGER
);

CREATE TABLE `egitmen` (
    `id`                 INTEGER PRIMARY KEY AUTOINCREMENT,
    `ad_soyad`           TEXT NOT NULL,
    `telefon`            TEXT,
    `eposta`             TEXT,
    `kullanici_id`       INTEGER REFERENCES `cy_kullanici`(`id`) ON DELETE SET NULL,
    `calisma_tipi`       TEXT,                 -- serbest_meslek, bordrolu, sirket_faturali
    `stopaj_orani`       NUMERIC,              -- boşsa 20
    `kdv_mukellefi`      INTEGER DEFAULT 0,
    `iban`               TEXT,
    `uzmanliklar`        TEXT,                 -- virgülle ayrılmış etiketler
    `belge_bitis_tarihi` TEXT,
    `renk`               TEXT,
    `aktif`              INTEGER DEFAULT 1,
    `ucret_ozel_kural`   INTEGER DEFAULT 0,
    `sabit_ucret_ozel`   NUMERIC,
    `kisi_ucreti_ozel`   NUMERIC,
    `olusturma`          TEXT,
    `olusturan_id`       INTEGER
);

CREATE TABLE `egitmen_hakedis` (
    `id`            INTEGER PRIMARY KEY AUTOINCREMENT,
    `hakedis_no`    TEXT,
    `egitmen_id`    INTEGER REFERENCES `egitmen`(`id`),
    `donem_bas`     TEXT,
    `donem_bit`     TEXT,
    `durum`         TEXT DEFAULT 'taslak',     -- taslak, onaylandi, odendi
    `seans_sayisi`  INTEGER DEFAULT 0,
    `ders_toplami`  NUMERIC DEFAULT 0,
    `ek_odeme`      NUMERIC DEFAULT 0,
    `kesinti`       NUMERIC DEFAULT 0,
    `brut_tutar`    NUMERIC,                   -- ders_toplami + ek_odeme - kesinti
    `stopaj_orani`  NUMERIC,
    `stopaj_tutari` NUMERIC,
    `kdv_orani`     NUMERIC,
    `kdv_tutari`    NUMERIC,
    `net_odenecek`  NUMERIC,
    `esmm_no`       TEXT,
    `odeme_tarihi`  TEXT,
    `aciklama`      TEXT,
    `olusturma`     TEXT,
    `olusturan_id`  INTEGER
);

CREATE TABLE `ders_seans` (
    `id`              INTEGER PRIMARY KEY AUTOINCREMENT,
    `tarih`           TEXT,
    `baslangic_saati` TEXT,
    `bitis_saati`     TEXT,                    -- başlangıç + ders_tipi.sure_dk
    `ders_tipi_id`    INTEGER REFERENCES `ders_tipi`(`id`),
    `salon_alan_id`   INTEGER REFERENCES `salon_alan`(`id`),
    `egitmen_id`      INTEGER REFERENCES `egitmen`(`id`),
    `durum`           TEXT DEFAULT 'planli',   -- planli, yapildi, iptal
    `iptal_nedeni`    TEXT,
    `egitmen_notu`    TEXT,
    `kapasite`        INTEGER,                 -- çalışır alet ya da salon kapasitesinden
    `dolu_sayisi`     INTEGER DEFAULT 0,
    `bekleyen_sayisi` INTEGER DEFAULT 0,
    `katilan_sayisi`  INTEGER DEFAULT 0,
    `yoklama_tamam`   INTEGER DEFAULT 0,
    `yoklama_zamani`  TEXT,
    `hakedis_id`      INTEGER REFERENCES `egitmen_hakedis`(`id`) ON DELETE SET NULL,
    `hakedis_tutar`   NUMERIC,
    `olusturma`       TEXT,
    `olusturan_id`    INTEGER
);

-- =====================================================================
-- Paketler, satış, üyelik, tahsilat
-- =====================================================================

CREATE TABLE `paket` (
    `id`                       INTEGER PRIMARY KEY AUTOINCREMENT,
    `ad`                       TEXT NOT NULL,
    `tur`                      TEXT,           -- seans_paketi, sureli_uyelik, ozel_ders, deneme_dersi, tek_ders
    `seans_adedi`              INTEGER DEFAULT 0,   -- 0 = sınırsız (süreli)
    `gecerlilik_gun`           INTEGER,
    `fiyat`                    NUMERIC,        -- KDV dahil
    `kdv_orani`                NUMERIC DEFAULT 20,
    `gecerli_kategoriler`      TEXT,           -- virgülle ders_tipi.kategori; boş = tüm dersler
    `haftalik_limit`           INTEGER DEFAULT 0,   -- 0 = limitsiz
    `aylik_ucretsiz_gec_iptal` INTEGER DEFAULT 0,
    `dondurma_hakki_gun`       INTEGER DEFAULT 0,
    `dondurma_adedi`           INTEGER DEFAULT 0,
    `aktif`                    INTEGER DEFAULT 1,
    `olusturma`                TEXT,
    `olusturan_id`             INTEGER
);

CREATE TABLE `satis` (
    `id`                INTEGER PRIMARY KEY AUTOINCREMENT,
    `satis_no`          TEXT,
    `tarih`             TEXT,
    `uye_id`            INTEGER REFERENCES `uye`(`id`),
    `satis_temsilcisi`  INTEGER REFERENCES `cy_kullanici`(`id`) ON DELETE SET NULL,
    `durum`             TEXT DEFAULT 'taslak', -- taslak, onaylandi, iptal
    `odeme_sekli`       TEXT,                  -- ödeme planı: pesin, taksit
    `pesinat`           NUMERIC DEFAULT 0,
    `taksit_sayisi`     INTEGER,
    `ilk_taksit_tarihi` TEXT,
    `indirim_tutari`    NUMERIC DEFAULT 0,
    `fatura_no`         TEXT,                  -- e-Arşiv fatura no
    `tahsil_edildi`     INTEGER DEFAULT 0,     -- peşinat / peşin tutar alındı
    `odeme_araci`       TEXT,                  -- nakit, kredi_karti, havale_eft
    `aciklama`          TEXT,
    `kdv_toplam`        NUMERIC,
    `genel_toplam`      NUMERIC,               -- KDV dahil
    `olusturma`         TEXT,
    `olusturan_id`      INTEGER
);

CREATE TABLE `satis_kalem` (                  -- satış satırları (Kaydet dt:)
    `id`            INTEGER PRIMARY KEY AUTOINCREMENT,
    `satis_id`      INTEGER REFERENCES `satis`(`id`) ON DELETE CASCADE,
    `paket_id`      INTEGER REFERENCES `paket`(`id`),
    `miktar`        NUMERIC DEFAULT 1,
    `birim_fiyat`   NUMERIC,                   -- KDV dahil
    `indirim_yuzde` NUMERIC DEFAULT 0,
    `kdv_orani`     NUMERIC,
    `olusturma`     TEXT,
    `olusturan_id`  INTEGER
);

CREATE TABLE `uyelik` (
    `id`                       INTEGER PRIMARY KEY AUTOINCREMENT,
    `uyelik_no`                TEXT,
    `uye_id`                   INTEGER REFERENCES `uye`(`id`),
    `paket_id`                 INTEGER REFERENCES `paket`(`id`),
    `satis_id`                 INTEGER REFERENCES `satis`(`id`) ON DELETE SET NULL,
    `durum`                    TEXT,           -- aktif, beklemede, donduruldu, bitti, iptal
    `baslangic_tarihi`         TEXT,
    `bitis_tarihi`             TEXT,
    `gecerlilik_gun`           INTEGER,        -- paketten kopya
    `toplam_seans`             INTEGER DEFAULT 0,   -- 0 = süreli / sınırsız
    `ek_seans`                 INTEGER DEFAULT 0,   -- telafi
    `kalan_seans`              NUMERIC DEFAULT 0,
    `rezerve_seans`            NUMERIC DEFAULT 0,   -- açık rezervasyonlarca bloke
    `kullanilan_seans`         NUMERIC DEFAULT 0,
    `yanan_seans`              NUMERIC DEFAULT 0,
    `net_tutar`                NUMERIC,        -- KDV hariç
    `brut_tutar`               NUMERIC,        -- KDV dahil
    `seans_birim_degeri`       NUMERIC,        -- net_tutar / toplam_seans
    `haftalik_limit`           INTEGER,        -- paketten kopya
    `aylik_ucretsiz_gec_iptal` INTEGER,        -- paketten kopya
    `dondurma_hakki_gun`       INTEGER,        -- paketten kopya
    `dondurma_adedi`           INTEGER,        -- paketten kopya
    `dondurulan_gun`           INTEGER DEFAULT 0,
    `uzatma_gun`               INTEGER DEFAULT 0,
    `olusturma`                TEXT,
    `olusturan_id`             INTEGER
);

CREATE TABLE `tahsilat` (
    `id`           INTEGER PRIMARY KEY AUTOINCREMENT,
    `makbuz_no`    TEXT,
    `satis_id`     INTEGER REFERENCES `satis`(`id`) ON DELETE SET NULL,
    `uye_id`       INTEGER REFERENCES `uye`(`id`),
    `taksit_no`    INTEGER,                    -- 0 = peşinat, 1..n = taksit
    `vade_tarihi`  TEXT,
    `tutar`        NUMERIC,
    `odenen_tutar` NUMERIC DEFAULT 0,
    `odeme_tarihi` TEXT,
    `odeme_sekli`  TEXT,                       -- ödeme aracı: nakit, kredi_karti, havale_eft
    `durum`        TEXT DEFAULT 'planlandi',   -- planlandi, kismi, gecikti, odendi, iptal
    `aciklama`     TEXT,
    `olusturma`    TEXT,
    `olusturan_id` INTEGER                     -- makbuzda teslim alan
);

-- =====================================================================
-- Rezervasyon, dondurma, ölçüm
-- =====================================================================

CREATE TABLE `rezervasyon` (
    `id`                 INTEGER PRIMARY KEY AUTOINCREMENT,
    `ders_seans_id`      INTEGER REFERENCES `ders_seans`(`id`),           -- rezervasyonlu seans silinmez; iptal edilir
    `uye_id`             INTEGER REFERENCES `uye`(`id`),
    `durum`              TEXT DEFAULT 'rezerve',   -- rezerve, bekleme, katildi, gelmedi, iptal, gec_iptal, ders_iptal
    `kaynak`             TEXT,                 -- resepsiyon, telefon, whatsapp, egitmen
    `aciklama`           TEXT,
    `alet_id`            INTEGER REFERENCES `alet`(`id`) ON DELETE SET NULL,
    `uyelik_id`          INTEGER REFERENCES `uyelik`(`id`) ON DELETE SET NULL,
    `kredi_durumu`       TEXT,                 -- yok, bloke, iade, kullanildi, yandi
    `kredi`              NUMERIC,
    `bekleme_sirasi`     INTEGER DEFAULT 0,
    `ucretsiz_gec_iptal` INTEGER DEFAULT 0,
    `iptal_zamani`       TEXT,
    `seans_tarihi`       TEXT,                 -- ders_seans.tarih kopyası
    `egitmen_id`         INTEGER REFERENCES `egitmen`(`id`) ON DELETE SET NULL,   -- ders_seans.egitmen_id kopyası
    `olusturma`          TEXT,
    `olusturan_id`       INTEGER
);

CREATE TABLE `dondurma` (
    `id`               INTEGER PRIMARY KEY AUTOINCREMENT,
    `uyelik_id`        INTEGER REFERENCES `uyelik`(`id`) ON DELETE CASCADE,
    `baslangic_tarihi` TEXT,
    `bitis_tarihi`     TEXT,                   -- dahil
    `gun_sayisi`       INTEGER DEFAULT 0,
    `neden`            TEXT,                   -- saglik, seyahat
    `durum`            TEXT DEFAULT 'talep',   -- talep, onaylandi, reddedildi, iptal
    `limit_disi`       INTEGER DEFAULT 0,
    `aciklama`         TEXT,
    `olusturma`        TEXT,
    `olusturan_id`     INTEGER
);

CREATE TABLE `olcum` (                        -- hassas veri: yalnızca eğitmen ve yönetici
    `id`           INTEGER PRIMARY KEY AUTOINCREMENT,
    `uye_id`       INTEGER REFERENCES `uye`(`id`) ON DELETE CASCADE,
    `tarih`        TEXT,
    `egitmen_id`   INTEGER REFERENCES `egitmen`(`id`) ON DELETE SET NULL,
    `boy_cm`       NUMERIC,
    `kilo_kg`      NUMERIC,
    `yag_orani`    NUMERIC,
    `bel_cm`       NUMERIC,
    `kalca_cm`     NUMERIC,
    `vki`          NUMERIC,                    -- kilo / (boy/100)^2
    `bel_kalca`    NUMERIC,                    -- bel / kalça
    `postur_notu`  TEXT,
    `saglik_notu`  TEXT,
    `hedef`        TEXT,
    `olusturma`    TEXT,
    `olusturan_id` INTEGER
);

CREATE INDEX `ix_rezervasyon_seans` ON `rezervasyon` (`ders_seans_id`);
CREATE INDEX `ix_rezervasyon_uye` ON `rezervasyon` (`uye_id`);
CREATE INDEX `ix_uyelik_uye` ON `uyelik` (`uye_id`);
CREATE INDEX `ix_ders_seans_tarih` ON `ders_seans` (`tarih`);
CREATE INDEX `ix_tahsilat_satis` ON `tahsilat` (`satis_id`);
CREATE INDEX `ix_satis_kalem_satis` ON `satis_kalem` (`satis_id`);

-- =====================================================================
-- Ayarlar (firma_adi ilk açılışta sorulur)
-- =====================================================================

INSERT INTO `cy_ayar` (`anahtar`, `deger`) VALUES
    ('kdv_orani', '20'),
    ('iptal_suresi_saat', '12'),
    ('borc_tolerans_gun', '3'),
    ('bekleme_kapanis_saat', '2'),
    ('gec_iptal_kredi_orani', '100'),
    ('gelmedi_ceza_esigi', '3'),
    ('rezervasyon_engel_gun', '7'),
    ('min_dondurma_gun', '7');

-- =====================================================================
-- Tablolar: menü başlığı ve görünen ad kolonu
-- =====================================================================

INSERT INTO `cy_tablo` (`tablo`, `baslik`, `gorunum`) VALUES
    ('uye', 'Üyeler', 'ad_soyad'),
    ('uyelik', 'Üyelikler / paketler', 'uyelik_no'),
    ('rezervasyon', 'Rezervasyonlar', NULL),
    ('ders_seans', 'Ders seansları', 'tarih'),
    ('satis', 'Satışlar', 'satis_no'),
    ('tahsilat', 'Tahsilatlar', 'makbuz_no'),
    ('dondurma', 'Dondurmalar', NULL),
    ('olcum', 'Ölçümler', 'tarih'),
    ('paket', 'Paket tanımları', 'ad'),
    ('ders_tipi', 'Ders tipleri', 'ad'),
    ('egitmen', 'Eğitmenler', 'ad_soyad'),
    ('egitmen_hakedis', 'Eğitmen hakedişleri', 'hakedis_no'),
    ('salon_alan', 'Salon alanları', 'ad'),
    ('alet', 'Aletler', 'kod');

-- =====================================================================
-- Belgeler
-- =====================================================================

INSERT INTO `cy_belge` (`kod`, `tablo`, `ad`) VALUES
    ('sozlesme', 'uyelik', 'Üyelik sözleşmesi'),
    ('makbuz', 'tahsilat', 'Tahsilat makbuzu'),
    ('hakedis-dokumu', 'egitmen_hakedis', 'Hakediş dökümü');

-- =====================================================================
-- Seçim listeleri (tablo, alan, değer, etiket, sıra)
-- =====================================================================

INSERT INTO `cy_secim` (`tablo`, `alan`, `deger`, `etiket`, `sira`) VALUES
    ('uye', 'durum', 'aktif', 'Aktif', 1),
    ('uye', 'durum', 'aday', 'Aday', 2),
    ('uye', 'durum', 'pasif', 'Pasif', 3),
    ('uye', 'durum', 'kara_liste', 'Kara liste', 4),

    ('uye', 'seviye', 'baslangic', 'Başlangıç', 1),
    ('uye', 'seviye', 'orta', 'Orta', 2),
    ('uye', 'seviye', 'ileri', 'İleri', 3),

    ('uye', 'kaynak', 'instagram', 'Instagram', 1),
    ('uye', 'kaynak', 'tavsiye', 'Tavsiye', 2),
    ('uye', 'kaynak', 'google', 'Google', 3),
    ('uye', 'kaynak', 'yuruyerek', 'Yürüyerek (kapıdan)', 4),
    ('uye', 'kaynak', 'kurumsal', 'Kurumsal', 5),

    ('uye', 'aday_takip', 'yeni', 'Yeni', 1),
    ('uye', 'aday_takip', 'deneme_planlandi', 'Deneme planlandı', 2),

    ('uyelik', 'durum', 'aktif', 'Aktif', 1),
    ('uyelik', 'durum', 'beklemede', 'Beklemede', 2),
    ('uyelik', 'durum', 'donduruldu', 'Donduruldu', 3),
    ('uyelik', 'durum', 'bitti', 'Bitti', 4),
    ('uyelik', 'durum', 'iptal', 'İptal', 5),

    ('paket', 'tur', 'seans_paketi', 'Seans paketi', 1),
    ('paket', 'tur', 'sureli_uyelik', 'Süreli üyelik', 2),
    ('paket', 'tur', 'ozel_ders', 'Özel ders', 3),
    ('paket', 'tur', 'deneme_dersi', 'Deneme dersi', 4),
    ('paket', 'tur', 'tek_ders', 'Tek ders', 5),

    ('satis', 'durum', 'taslak', 'Taslak', 1),
    ('satis', 'durum', 'onaylandi', 'Onaylandı', 2),
    ('satis', 'durum', 'iptal', 'İptal', 3),

    ('satis', 'odeme_sekli', 'pesin', 'Peşin', 1),
    ('satis', 'odeme_sekli', 'taksit', 'Taksitli', 2),

    ('satis', 'odeme_araci', 'nakit', 'Nakit', 1),
    ('satis', 'odeme_araci', 'kredi_karti', 'Kredi kartı', 2),
    ('satis', 'odeme_araci', 'havale_eft', 'Havale / EFT', 3),

    ('tahsilat', 'odeme_sekli', 'nakit', 'Nakit', 1),
    ('tahsilat', 'odeme_sekli', 'kredi_karti', 'Kredi kartı', 2),
    ('tahsilat', 'odeme_sekli', 'havale_eft', 'Havale / EFT', 3),

    ('tahsilat', 'durum', 'planlandi', 'Planlandı', 1),
    ('tahsilat', 'durum', 'kismi', 'Kısmi ödendi', 2),
    ('tahsilat', 'durum', 'gecikti', 'Gecikti', 3),
    ('tahsilat', 'durum', 'odendi', 'Ödendi', 4),
    ('tahsilat', 'durum', 'iptal', 'İptal', 5),

    ('rezervasyon', 'durum', 'rezerve', 'Rezerve', 1),
    ('rezervasyon', 'durum', 'bekleme', 'Bekleme', 2),
    ('rezervasyon', 'durum', 'katildi', 'Katıldı', 3),
    ('rezervasyon', 'durum', 'gelmedi', 'Gelmedi', 4),
    ('rezervasyon', 'durum', 'iptal', 'İptal', 5),
    ('rezervasyon', 'durum', 'gec_iptal', 'Geç iptal', 6),
    ('rezervasyon', 'durum', 'ders_iptal', 'Ders iptali', 7),

    ('rezervasyon', 'kredi_durumu', 'yok', 'Kredi yok', 1),
    ('rezervasyon', 'kredi_durumu', 'bloke', 'Bloke', 2),
    ('rezervasyon', 'kredi_durumu', 'iade', 'İade edildi', 3),
    ('rezervasyon', 'kredi_durumu', 'kullanildi', 'Kullanıldı', 4),
    ('rezervasyon', 'kredi_durumu', 'yandi', 'Yandı', 5),

    ('rezervasyon', 'kaynak', 'resepsiyon', 'Resepsiyon', 1),
    ('rezervasyon', 'kaynak', 'telefon', 'Telefon', 2),
    ('rezervasyon', 'kaynak', 'whatsapp', 'WhatsApp', 3),
    ('rezervasyon', 'kaynak', 'egitmen', 'Eğitmen', 4),

    ('ders_seans', 'durum', 'planli', 'Planlı', 1),
    ('ders_seans', 'durum', 'yapildi', 'Yapıldı', 2),
    ('ders_seans', 'durum', 'iptal', 'İptal', 3),

    ('ders_tipi', 'kategori', 'grup_reformer', 'Grup reformer', 1),
    ('ders_tipi', 'kategori', 'grup_mat', 'Grup mat', 2),
    ('ders_tipi', 'kategori', 'hamile', 'Hamile pilates', 3),
    ('ders_tipi', 'kategori', 'ozel_ders', 'Özel ders', 4),

    ('ders_tipi', 'seviye', 'baslangic', 'Başlangıç', 1),
    ('ders_tipi', 'seviye', 'orta', 'Orta', 2),
    ('ders_tipi', 'seviye', 'ileri', 'İleri', 3),
    ('ders_tipi', 'seviye', 'hamile', 'Hamile', 4),
    ('ders_tipi', 'seviye', 'tum', 'Tüm seviyeler', 5),

    ('ders_tipi', 'alet_turu', 'reformer', 'Reformer', 1),
    ('ders_tipi', 'alet_turu', 'tower', 'Tower', 2),
    ('ders_tipi', 'alet_turu', 'chair', 'Chair', 3),
    ('ders_tipi', 'alet_turu', 'yok', 'Alet yok', 4),

    ('ders_tipi', 'egitmen_ucret_tipi', 'sabit', 'Sabit', 1),
    ('ders_tipi', 'egitmen_ucret_tipi', 'kisi_basi', 'Kişi başı', 2),
    ('ders_tipi', 'egitmen_ucret_tipi', 'sabit_arti_esik_ustu', 'Sabit + eşik üstü kişi başı', 3),

    ('alet', 'tur', 'reformer', 'Reformer', 1),
    ('alet', 'tur', 'tower', 'Tower', 2),
    ('alet', 'tur', 'chair', 'Chair', 3),

    ('alet', 'durum', 'aktif', 'Aktif', 1),
    ('alet', 'durum', 'arizali', 'Arızalı', 2),
    ('alet', 'durum', 'bakimda', 'Bakımda', 3),
    ('alet', 'durum', 'kullanim_disi', 'Kullanım dışı', 4),

    ('egitmen', 'calisma_tipi', 'serbest_meslek', 'Serbest meslek', 1),
    ('egitmen', 'calisma_tipi', 'bordrolu', 'Bordrolu', 2),
    ('egitmen', 'calisma_tipi', 'sirket_faturali', 'Şirket faturalı', 3),

    ('dondurma', 'durum', 'talep', 'Talep', 1),
    ('dondurma', 'durum', 'onaylandi', 'Onaylandı', 2),
    ('dondurma', 'durum', 'reddedildi', 'Reddedildi', 3),
    ('dondurma', 'durum', 'iptal', 'İptal', 4),

    ('dondurma', 'neden', 'saglik', 'Sağlık', 1),
    ('dondurma', 'neden', 'seyahat', 'Seyahat', 2),

    ('egitmen_hakedis', 'durum', 'taslak', 'Taslak', 1),
    ('egitmen_hakedis', 'durum', 'onaylandi', 'Onaylandı', 2),
    ('egitmen_hakedis', 'durum', 'odendi', 'Ödendi', 3);

-- =====================================================================
-- Rol izinleri (yonetici her denetimi geçer, satırı yoktur).
-- Ölçüm ve sağlık notunu yalnızca eğitmen ve yönetici görür.
-- =====================================================================

INSERT INTO `cy_rol_izin` (`rol`, `tablo`, `oku`, `yaz`) VALUES
    -- resepsiyon: üye, satış, tahsilat, rezervasyon, dondurma ve seans yazar; ölçüm ve hakediş göremez
    ('resepsiyon', 'uye', 1, 1),
    ('resepsiyon', 'uyelik', 1, 0),
    ('resepsiyon', 'paket', 1, 0),
    ('resepsiyon', 'satis', 1, 1),
    ('resepsiyon', 'tahsilat', 1, 1),
    ('resepsiyon', 'rezervasyon', 1, 1),
    ('resepsiyon', 'dondurma', 1, 1),
    ('resepsiyon', 'ders_seans', 1, 1),
    ('resepsiyon', 'ders_tipi', 1, 0),
    ('resepsiyon', 'egitmen', 1, 0),
    ('resepsiyon', 'salon_alan', 1, 0),
    ('resepsiyon', 'alet', 1, 0),
    ('resepsiyon', 'olcum', 0, 0),
    ('resepsiyon', 'egitmen_hakedis', 0, 0),

    -- egitmen: yoklama (rezervasyon) ve ölçüm yazar; kendi seans, rezervasyon, hakediş ve eğitmen kaydını görür
    ('egitmen', 'uye', 1, 0),
    ('egitmen', 'uyelik', 1, 0),
    ('egitmen', 'paket', 1, 0),
    ('egitmen', 'satis', 0, 0),
    ('egitmen', 'tahsilat', 0, 0),
    ('egitmen', 'rezervasyon', 1, 1),
    ('egitmen', 'dondurma', 1, 0),
    ('egitmen', 'ders_seans', 1, 0),
    ('egitmen', 'ders_tipi', 1, 0),
    ('egitmen', 'egitmen', 1, 0),
    ('egitmen', 'salon_alan', 1, 0),
    ('egitmen', 'alet', 1, 0),
    ('egitmen', 'olcum', 1, 1),
    ('egitmen', 'egitmen_hakedis', 1, 0),

    -- muhasebe: ölçüm dışında her şeyi okur; yalnızca tahsilat yazar (hakediş salt okunur)
    ('muhasebe', 'uye', 1, 0),
    ('muhasebe', 'uyelik', 1, 0),
    ('muhasebe', 'paket', 1, 0),
    ('muhasebe', 'satis', 1, 0),
    ('muhasebe', 'tahsilat', 1, 1),
    ('muhasebe', 'rezervasyon', 1, 0),
    ('muhasebe', 'dondurma', 1, 0),
    ('muhasebe', 'ders_seans', 1, 0),
    ('muhasebe', 'ders_tipi', 1, 0),
    ('muhasebe', 'egitmen', 1, 0),
    ('muhasebe', 'salon_alan', 1, 0),
    ('muhasebe', 'alet', 1, 0),
    ('muhasebe', 'olcum', 0, 0),
    ('muhasebe', 'egitmen_hakedis', 1, 0);
