-- Oscilloscope channels (source of Config\Channel.mdb): NUM is CH + the drive's channel number.
-- sign '1' signed / '0' unsigned; value = raw x coefficient; min/max: raw range; width: registers; scale: suggested Y step.
CREATE TABLE Channel (NUM TEXT(10), Name TEXT(80), sign TEXT(1), coefficient DOUBLE, scale INTEGER, min INTEGER, max INTEGER, width INTEGER, unit TEXT(20));
INSERT INTO Channel (NUM, Name, sign, coefficient, scale, min, max, width, unit) VALUES ('CH01', 'Speed feedback', '1', 1, 500, -6000, 6000, 1, 'rpm');
INSERT INTO Channel (NUM, Name, sign, coefficient, scale, min, max, width, unit) VALUES ('CH02', 'Speed reference', '1', 1, 500, -6000, 6000, 1, 'rpm');
INSERT INTO Channel (NUM, Name, sign, coefficient, scale, min, max, width, unit) VALUES ('CH03', 'Torque reference', '1', 0.1, 50, -3000, 3000, 1, '%');
INSERT INTO Channel (NUM, Name, sign, coefficient, scale, min, max, width, unit) VALUES ('CH04', 'Phase current', '1', 0.01, 5, -5000, 5000, 1, 'A');
INSERT INTO Channel (NUM, Name, sign, coefficient, scale, min, max, width, unit) VALUES ('CH05', 'Position deviation', '1', 1, 1000, -10000000, 10000000, 2, 'pulse');
INSERT INTO Channel (NUM, Name, sign, coefficient, scale, min, max, width, unit) VALUES ('CH06', 'DC bus voltage', '0', 0.1, 50, 0, 5000, 1, 'V');
