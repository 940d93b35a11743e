-- The catalog: its pages (parent_id 0 is the top of the index, texts are split on '|'), their offers
-- (an offer with a subscription gives that club for subscription_days days instead of furniture),
-- the voucher codes, the pet races, the club gifts and the furniture 100-129 that it sells.
CREATE TABLE catalog_pages (
  id INT NOT NULL PRIMARY KEY,
  parent_id INT NOT NULL DEFAULT 0,
  caption VARCHAR(100) NOT NULL,
  icon INT NOT NULL DEFAULT 1,
  min_rank INT NOT NULL DEFAULT 1,
  layout VARCHAR(50) NOT NULL DEFAULT 'default',
  texts TEXT NOT NULL
);

CREATE TABLE catalog_items (
  id INT NOT NULL PRIMARY KEY,
  page_id INT NOT NULL,
  furni_id INT NOT NULL DEFAULT 0,
  name VARCHAR(100) NOT NULL,
  cost_credits INT NOT NULL DEFAULT 0,
  cost_pixels INT NOT NULL DEFAULT 0,
  amount INT NOT NULL DEFAULT 1,
  subscription VARCHAR(50) NOT NULL DEFAULT '',
  subscription_days INT NOT NULL DEFAULT 0
);

CREATE TABLE catalog_vouchers (
  code VARCHAR(50) NOT NULL PRIMARY KEY,
  credits INT NOT NULL
);

CREATE TABLE catalog_pet_races (
  pet_type INT NOT NULL,
  race INT NOT NULL
);

INSERT INTO furniture (id, name, type, spriteid, length, width, height, can_sit, can_walk, can_trade, interactor) VALUES
(100, 'chair_norja', 's', 100, 1, 1, 1.0, '1', '0', '1', 'default'),
(101, 'table_norja', 's', 101, 2, 2, 0.8, '0', '0', '1', 'default'),
(102, 'sofa_norja', 's', 102, 2, 1, 1.0, '1', '0', '1', 'default'),
(103, 'lamp_pixel', 's', 103, 1, 1, 1.5, '0', '0', '0', 'default'),
(104, 'poster_blizzard', 'i', 104, 1, 1, 0, '0', '0', '1', 'default'),
(105, 'gate_norja', 's', 105, 1, 1, 1.0, '0', '0', '1', 'gate'),
(106, 'icecream_machine', 's', 106, 1, 1, 1.0, '0', '0', '1', 'drinks'),
(107, 'jukebox_basic', 's', 107, 1, 1, 1.0, '0', '0', '1', 'musicplayer'),
(108, 'CF_5_goldbar', 's', 108, 1, 1, 0.5, '0', '0', '1', 'default'),
(109, 'CF_20_moneybag', 's', 109, 1, 1, 0.5, '0', '0', '1', 'default'),
(110, 'bb_gate_red', 's', 110, 1, 1, 0, '0', '1', '1', 'default'),
(111, 'bb_patch_1', 's', 111, 1, 1, 0, '0', '1', '1', 'default'),
(112, 'fball_ball', 's', 112, 1, 1, 0, '0', '1', '1', 'default'),
(113, 'wf_trg_says_something', 's', 113, 1, 1, 0, '0', '1', '1', 'default'),
(114, 'wf_act_show_message', 's', 114, 1, 1, 0, '0', '1', '1', 'default'),
(115, 'throne_staff', 's', 115, 1, 1, 1.2, '1', '0', '0', 'default');

INSERT INTO catalog_pages (id, parent_id, caption, icon, min_rank, layout, texts) VALUES
(1, 0, 'Portada', 1, 1, 'frontpage', 'Bienvenido al catálogo|Elige una página a la izquierda'),
(2, 0, 'Muebles', 2, 1, 'default', 'Muebles para tu sala'),
(3, 2, 'Básicos', 3, 1, 'default', 'Sillas, mesas y sofás'),
(4, 2, 'Interactivos', 4, 1, 'default', 'Puertas, máquinas y música'),
(5, 2, 'Intercambio', 5, 1, 'default', 'Muebles que se cambian por créditos'),
(6, 0, 'Juegos', 6, 1, 'default', 'Juegos de sala y wired'),
(7, 0, 'Club', 7, 1, 'club', 'Hazte del club|Bailes, vestuario y regalos cada mes'),
(8, 0, 'Staff', 8, 5, 'default', 'Solo para el staff');

INSERT INTO catalog_items (id, page_id, furni_id, name, cost_credits, cost_pixels, amount, subscription, subscription_days) VALUES
(1, 3, 100, 'chair_norja', 3, 0, 1, '', 0),
(2, 3, 100, 'chair_norja_pack', 8, 0, 3, '', 0),
(3, 3, 101, 'table_norja', 4, 0, 1, '', 0),
(4, 3, 102, 'sofa_norja', 6, 0, 1, '', 0),
(5, 3, 103, 'lamp_pixel', 0, 20, 1, '', 0),
(6, 3, 104, 'poster_blizzard', 2, 0, 1, '', 0),
(7, 4, 105, 'gate_norja', 5, 0, 1, '', 0),
(8, 4, 106, 'icecream_machine', 6, 0, 1, '', 0),
(9, 4, 107, 'jukebox_basic', 10, 0, 1, '', 0),
(10, 5, 108, 'CF_5_goldbar', 5, 0, 1, '', 0),
(11, 5, 109, 'CF_20_moneybag', 20, 0, 1, '', 0),
(12, 6, 110, 'bb_gate_red', 5, 0, 1, '', 0),
(13, 6, 111, 'bb_patch_1', 1, 0, 1, '', 0),
(14, 6, 112, 'fball_ball', 3, 0, 1, '', 0),
(15, 6, 113, 'wf_trg_says_something', 4, 0, 1, '', 0),
(16, 6, 114, 'wf_act_show_message', 4, 0, 1, '', 0),
(17, 7, 0, 'club_1_mes', 25, 0, 1, 'habbo_club', 31),
(18, 7, 0, 'club_3_meses', 60, 0, 1, 'habbo_club', 93),
(19, 7, 0, 'vip_1_mes', 40, 0, 1, 'habbo_vip', 31),
(20, 8, 115, 'throne_staff', 1, 0, 1, '', 0);

INSERT INTO catalog_vouchers (code, credits) VALUES
('BIENVENIDA', 50),
('NAVIDAD', 100);

-- Pet types: 0 dog, 1 cat, 2 crocodile.
INSERT INTO catalog_pet_races (pet_type, race) VALUES
(0, 0), (0, 1), (0, 2), (0, 3),
(1, 0), (1, 1), (1, 2),
(2, 0), (2, 1);

INSERT INTO club_gifts (name, type, spriteid, is_vip, days) VALUES
('club_sofa', 's', 3001, '0', 31),
('club_lamp', 's', 3002, '0', 31),
('vip_throne', 's', 3003, '1', 31);
