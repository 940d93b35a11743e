-- Furniture definitions (type 's' floor, 'i' wall).
INSERT INTO furniture (id, name, type, spriteid, length, width, height, can_sit, can_walk, interactor) VALUES
(1, 'chair_basic', 's', 1, 1, 1, 1.0, '1', '0', 'default'),
(2, 'poster', 'i', 4001, 1, 1, 0, '0', '0', 'default');
-- Room furniture: a seat, a 2x1 table that cannot be walked on, a gate.
INSERT INTO furniture (id, name, type, spriteid, length, width, height, can_sit, can_walk, interactor) VALUES
(10, 'chair_plain', 's', 10, 1, 1, 1.0, '1', '0', 'default'),
(11, 'table_plain', 's', 11, 2, 1, 1.0, '0', '0', 'default'),
(12, 'gate_plain', 's', 12, 1, 1, 1.0, '0', '0', 'gate');
