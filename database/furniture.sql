-- Furniture definitions (type 's' floor, 'i' wall).
INSERT INTO furniture (id, name, type, spriteid, length, width, height, can_sit, can_walk, interactor) VALUES
(1, 'chair_basic', 's', 1, 1, 1, 1.0, '1', '0', 'default'),
(2, 'poster', 'i', 4001, 1, 1, 0, '0', '0', 'default');
-- Room furniture: a seat, a 2x1 table that cannot be walked on, a gate.
INSERT INTO furniture (id, name, type, spriteid, length, width, height, can_sit, can_walk, interactor) VALUES
(10, 'chair_plain', 's', 10, 1, 1, 1.0, '1', '0', 'default'),
(11, 'table_plain', 's', 11, 2, 1, 1.0, '0', '0', 'default'),
(12, 'gate_plain', 's', 12, 1, 1, 1.0, '0', '0', 'gate');
-- Furniture jobs: room papers (used up when applied), credit furniture (exchanged for the credits
-- in their names), drink dispensers, a stand that turns the user, a queue tile that carries the user
-- and a lamp that toggles.
INSERT INTO furniture (id, name, type, spriteid, length, width, height, can_sit, can_walk, interactor) VALUES
(30, 'wallpaper_plain', 'i', 30, 1, 1, 0, '0', '0', 'default'),
(31, 'floor_a2', 'i', 31, 1, 1, 0, '0', '0', 'default'),
(32, 'landscape_plain', 'i', 32, 1, 1, 0, '0', '0', 'default'),
(33, 'CF_1', 's', 33, 1, 1, 0.5, '0', '0', 'default'),
(34, 'CF_5', 's', 34, 1, 1, 0.5, '0', '0', 'default'),
(35, 'CF_20', 's', 35, 1, 1, 0.5, '0', '0', 'default'),
(36, 'CF_50', 's', 36, 1, 1, 0.5, '0', '0', 'default'),
(37, 'CF_100', 's', 37, 1, 1, 0.5, '0', '0', 'default'),
(38, 'CF_200', 's', 38, 1, 1, 0.5, '0', '0', 'default'),
(39, 'CF_500', 's', 39, 1, 1, 0.5, '0', '0', 'default'),
(40, 'drinks_machine', 's', 40, 1, 1, 1.0, '0', '0', 'drinks'),
(41, 'icecream_dispenser', 's', 41, 1, 1, 1.0, '0', '0', 'drinks'),
(42, 'rare_stand', 's', 42, 1, 1, 0, '0', '1', 'default'),
(43, 'queue_tile', 's', 43, 1, 1, 0, '0', '1', 'default'),
(44, 'lamp_plain', 's', 44, 1, 1, 1.5, '0', '0', 'default');
