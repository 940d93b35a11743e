-- Furniture definitions (type 's' floor, 'i' wall).
INSERT INTO furniture (id, name, type, spriteid, length, width, height, can_sit, can_walk, interactor) VALUES
(1, 'chair_basic', 's', 1, 1, 1, 1.0, '1', '0', 'default'),
(2, 'poster', 'i', 4001, 1, 1, 0, '0', '0', 'default');
