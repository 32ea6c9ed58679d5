-- MinovioMobile database as CubeDataPro uses it (schema dbo of database minoviomobile).

CREATE TABLE SaveCubeJson (
    Phone varchar(16),
    Json varchar(500),
    AddDate varchar(8),
    AddTime varchar(6),
    Updated varchar(1),
    UpdateDay varchar(8)
);
